/*
 * Holds the numeric keys and fixed-layout structs used to read SOFiSTiK database records. Kwh
 * constants are primary keys and Kwl constants are subkeys; CdbWrapper.ReadAll<T> takes such a
 * pair, key first, and yields records as values of struct T, as SupportFinder does for nodes,
 * kinematic constraints and springs. Every struct is sequential with Pack = 4 and holds only
 * 4-byte ints, floats and fixed arrays of them, so no padding appears and declared order alone
 * fixes each byte offset.
 */
using System;
using System.Runtime.InteropServices;

namespace ALNOVIO.GH.Core
{
    /// <summary>
    /// SOFiSTiK database record type constants (KWH)
    /// </summary>
    public static class CdbRecords
    {
        // Subkey levels per database
        public const int KwhSections = 9;
        /// <summary>
        /// Each Kwl constant is the subkey for the Kwh constant declared with it; SupportFinder
        /// passes 0 as a literal subkey for keys 21 and 170 instead of a named constant.
        /// </summary>
        public const int KwlSectionTotal = 0;

        public const int KwhSystem = 10;
        public const int KwlSystemInfo = 0;

        // Load cases
        public const int KwhLoadCaseCtrl = 12;

        // Nodes (ASE FE data)
        public const int KwhNodes = 20;
        public const int KwlNodeXyz = 0;

        /// <summary>
        /// Key 24 is separate from the node data key 20, and its records have the 60-byte
        /// CNodeDisplacement shape of one int and fourteen floats.
        /// </summary>
        public const int KwhDisplacements = 24;

        // Beams
        public const int KwhBeams = 100;
        public const int KwlBeamData = 0;

        /// <summary>
        /// Result keys here sit two above their data keys: beams use 100 and 102, truss 150 and
        /// 152, and cable 160 and 162.
        /// </summary>
        public const int KwhBeamForces = 102;

        // Quads
        public const int KwhQuads = 200;
        public const int KwlQuadData = 0;

        public const int KwhQuadForces = 210;
        public const int KwhQuadStress = 220;

        // Materials
        public const int KwhMaterials = 1;

        // GRAPH
        public const int KwhGeometry = 3;
        public const int KwhStructPoints = 30;
        public const int KwhStructLines = 31;

        // ASE — kinematic constraints
        public const int KwhKinConstraints = 21;

        // ASE — tendon / PT data
        public const int KwhTendons = 44;

        // Additional ASE result records
        public const int KwhBeamStress = 105;

        // Truss/Cable/Spring
        public const int KwhTruss = 150;
        public const int KwhCable = 160;
        public const int KwhSpring = 170;
        public const int KwhTrussForces = 152;
        public const int KwhCableForces = 162;

        // Eigenvalue
        // CLcEige — sizeof = 188
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
        public unsafe struct CLcEige
        {
            /// <summary>
            /// Six ints (24 bytes) and sixteen floats (64 bytes) make 88; Name, Access and Rtex add
            /// 28, 4 and 68, giving the 188 noted above.
            /// </summary>
            public int Kind; public int Ityp; public int Theo; public int NrMode; public int Dir; public int Plc;
            public float Omega; public float Modd; public float Tgtv;
            public float Val4; public float Val5; public float Val6; public float Val7; public float Val8;
            public float GamX; public float GamY; public float GamZ; public float Mk;
            public float Val13; public float Val14; public float Val15; public float Val16;
            /// <summary>
            /// The buffer length is part of the record size: changing 7 shifts Access and Rtex and
            /// the struct no longer spans 188 bytes.
            /// </summary>
            public fixed int Name[7];   // 28 bytes
            public int Access;
            public fixed int Rtex[17];  // 68 bytes
        }

        // CLoadCaseCtrl — sizeof 188
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
        public unsafe struct CLoadCaseCtrl
        {
            /// <summary>
            /// Also 188 bytes but laid out differently from CLcEige: three ints and Iba take 20
            /// bytes, Plc and Rpar 8, and fifteen floats 60, then Name sits at +88 and Rtex at
            /// +120.
            /// </summary>
            public int Kind; public int Ityp; public int Theo;
            public fixed int Iba[2];
            public int Plc;
            public float Rpar;
            public float Psi0, Psi1, Psi2, Fact, Facx, Facy, Facz;
            public float Rx, Ry, Rz, Cri1, Cri2, Cri3, Gam1, Gam2;
            public fixed int Name[8];   // 32 bytes
            public fixed int Rtex[17];  // 68 bytes
        }

        // CNode — sizeof = 28
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct CNode
        {
            /// <summary>
            /// SupportFinder skips records whose Nr is zero or negative and uses Nr as the key for
            /// coordinates and support flags.
            /// </summary>
            public int Nr;
            public int Inr;
            /// <summary>
            /// Only the low six bits count for SupportFinder's mask 63: Kfix = 7 marks the node
            /// supported, while Kfix = 64 gives 64 &amp; 63 = 0 and does not.
            /// </summary>
            public int Kfix;
            public int Ncod;
            public float X, Y, Z;
        }

        // CMaterial — sizeof = 80
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public unsafe struct CMaterial
        {
            public int Id;
            public int Type;
            public int Class;
            /// <summary>
            /// Seventeen ints (68 bytes) after the three 4-byte fields give the 80-byte total.
            /// </summary>
            public fixed int Title[17]; // 68 bytes
        }

        // CSection — sizeof = 68
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct CSection
        {
            /// <summary>
            /// Three ints and fourteen floats make 12 + 56 = 68 bytes; with no fixed buffers, this
            /// struct needs no unsafe modifier.
            /// </summary>
            public int Id; public int Mno; public int Mrf;
            public float A, Ay, Az, It, Iy, Iz, Iyz, Ys, Zs, Ysc, Zsc;
            public float Em, Gm, Gam;
        }

        // CQuad — sizeof 148
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public unsafe struct CQuad
        {
            public int Nr;
            /// <summary>
            /// IsTriangle reads Node[3]: {5, 6, 7, 0} and {5, 6, 7, 7} are triangles, while {5, 6,
            /// 7, 8} is a quad.
            /// </summary>
            public fixed int Node[4];
            public int Mat, Mrf, Nra;
            public fixed float Det[3];
            public fixed float Thick[5];
            public float Cb, Cq;
            public fixed float TMatrix[9];
            public int Ifc1;
            public fixed float Dfc1[4];
            public int Ifc2;
            public fixed float Dfc2[4];

            /// <summary>A fourth node of 0, or one repeating the third, makes the element a triangle.</summary>
            public bool IsTriangle => Node[3] == 0 || Node[3] == Node[2];
        }

        // ============================================================
        // KWH 100 — Beam data
        // ============================================================
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public unsafe struct CBeam
        {
            /// <summary>
            /// The offset comments follow from all members being 4 bytes wide; for example, T
            /// starts at +20 after Nr, the two Node ints, Np and Dl, and its nine floats end at
            /// +56.
            /// </summary>
            public int Nr;                           // +0
            public fixed int Node[2];                // +4
            public int Np;                           // +12
            public float Dl;                         // +16
            public fixed float T[9];                 // +20
            public fixed float Ex[6];                // +56
            public int Nref;                         // +80
            public fixed float Spar[2];              // +84
            public float Bety;                       // +92
            public float Betz;                       // +96
            public float Ldfy;                       // +100
            public float Ldfz;                       // +104

            /// <summary>Beam data records live under KWH 100, KWL 0.</summary>
            public const int TypeKey = KwhBeams;
            /// <summary>
            /// N1, N2 and SectionNumber are read-only views of Node[0], Node[1] and Np; like the
            /// TypeKey constant, they take no space in the 108-byte record.
            /// </summary>
            public int N1 => Node[0];
            public int N2 => Node[1];
            public int SectionNumber => Np;
        }
        // Total: 108 bytes (Pack 4)

        // ============================================================
        // KWH 102 — Beam forces
        // ============================================================
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct CBeamForce
        {
            /// <summary>
            /// Nr followed by thirty-eight floats gives 39 × 4 = 156 bytes, with no fixed buffers,
            /// so no unsafe modifier is needed.
            /// </summary>
            public int Nr;           // +0
            public float X;          // +4
            public float N;          // +8
            public float Vy;         // +12
            public float Vz;         // +16
            public float Mt;         // +20
            public float My;         // +24
            public float Mz;         // +28
            public float Mb;         // +32
            public float Mt2;        // +36
            public float BUx;        // +40
            public float BUy;        // +44
            public float BUz;        // +48
            public float PhiX;       // +52
            public float PhiY;       // +56
            public float PhiZ;       // +60
            public float PhiW;       // +64
            public float Mt3;        // +68
            public float Pa;         // +72
            public float Pt;         // +76
            public float Pty;        // +80
            public float Ptz;        // +84
            public float Q1;         // +88
            public float Q2;         // +92
            public float Q3;         // +96
            public float Q0;         // +100
            public float Uxx;        // +104
            public float Uyy;        // +108
            public float Uzz;        // +112
            public float AlphX;      // +116
            public float BetaX;      // +120
            public float BetaY;      // +124
            public float BetaZ;      // +128
            public float BetaW;      // +132
            public float Alph2X;     // +136
            public float Beta2X;     // +140
            public float Beta2Y;     // +144
            public float Beta2Z;     // +148
            public float Beta2W;     // +152
            // Total: 156 bytes
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct CBeamStress
        {
            /// <summary>
            /// Two ints then eighteen floats make 80 bytes; because Mnr comes first, X is at +8
            /// here rather than at +4 as in CBeamForce.
            /// </summary>
            public int Nr;     // +0
            public int Mnr;    // +4
            public float X;    // +8
            public float Sigc; public float Sigt; public float Tau;  // +12,+16,+20
            public float Sigv;  // +24
            public float Si;    // +28
            public float Sii;   // +32
            public float Sigo;  // +36
            public float Sigu;  // +40
            public float Dsig;  // +44
            public float Dtau;  // +48
            public float Sigw;  // +52
            public float Vb;    // +56
            public float Es0;   // +60
            public float Esy;   // +64
            public float Esz;   // +68
            public float Yc;    // +72
            public float Zc;    // +76
        }

        // --- KWH 24: Node displacements ---
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct CNodeDisplacement
        {
            public int Nr;
            public float Ux, Uy, Uz, Urx, Ury, Urz, Urb;
            public float Px, Py, Pz;
            public float Mx, My, Mz, Mb;
        }

        // --- KWH 21: Kinematic constraints/couplings ---
        [StructLayout(LayoutKind.Sequential, Pack = 4,CharSet=CharSet.Ansi)]
        public unsafe struct CNodeKin
        {
            /// <summary>
            /// 36 bytes: Ktl, Nr, two Kr ints, three Dxyz floats, Dd and Ff. SupportFinder reads
            /// this from key 21, subkey 0, uses only Nr and skips values of zero or less.
            /// </summary>
            public int Ktl;
            public int Nr;
            public fixed int Kr[2];
            public fixed float Dxyz[3];
            public float Dd;
            public float Ff;
        }

        // --- KWH 210: Quad forces ---

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public unsafe struct CQuadForce
        {
            /// <summary>
            /// Nine leading fields (36 bytes), Sg (128 bytes) and the three five-float buffers (60
            /// bytes) make 224 bytes per record.
            /// </summary>
            public int Nr;
            public float Mxx, Myy, Mxy;
            public float Vx, Vy;
            public float Nx, Ny, Nxy;
            public fixed float Sg[32];  // 32 floats = 128 bytes
            public fixed float Hp1[5]; public fixed float Hp2[5]; public fixed float Hp3[5];
        }

        // --- KWH 150/152: Truss ---

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public unsafe struct CTruss
        {
            /// <summary>
            /// Nr, two Node ints, Nrq, three T floats, five floats and Nref make 52 bytes.
            /// </summary>
            public int Nr;
            public fixed int Node[2];
            public int Nrq;
            public fixed float T[3];
            public float Dl, Pre, Gap, Riss, Flie;
            public int Nref;
        }

        // --- KWH 160/162: Cable ---

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public unsafe struct CCable
        {
            public int Nr;
            public fixed int Node[2];
            public int Nrq;
            public fixed float T[3];
            public float Dl, Pre, Gap, Riss, Flie;
            public int Nref;
        }

        // --- KWH 170: Spring ---

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public unsafe struct CSpring
        {
            /// <summary>
            /// 88 bytes: four ints (16), T (12), eleven floats (44), Tb (12) and Nref (4).
            /// </summary>
            public int Nr;
            /// <summary>
            /// SupportFinder adds Node[0] to the supported set only when both Nr and Node[0] are
            /// positive; Node[1] is not consulted there.
            /// </summary>
            public fixed int Node[2];
            public int Nrq;
            public fixed float T[3];
            public float Aref, Cp, Cq, Cm, Pre, Gap, Riss, Flie, Dp, Dq, Dm;
            public fixed float Tb[3];
            public int Nref;
        }

        // --- KWH 44: Tendon ---

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public unsafe struct CTendon
        {
            /// <summary>
            /// Seven single ints fill +0 to +28, so Niba starts at +28.
            /// </summary>
            public int Id0;    // +0
            public int Nrspur; // +4
            public int Nrspli; // +8
            public int Nrstrg; // +12
            public int Igref;  // +16
            public int Igtyp;  // +20
            public int IzRef;  // +24
            public fixed int Niba[3];   // 12 bytes
            public int Nrsv;
            public int Nsp;
            public int Mata;
            public int Nvart; public int Nvartu; public int Nvvor;
            /// <summary>
            /// Nvbit starts at +64 and Lfp at +72, and Igsys and Id21 follow at +80 and +84.
            /// </summary>
            public fixed int Nvbit[2];  // 8 bytes
            public fixed int Lfp[2];    // 8 bytes
            public int Igsys;
            public int Id21;
            /// <summary>
            /// Floats begin at +88 with Kapa; Valm sits at +120 and Text at +136, ending the record
            /// at 204 bytes.
            /// </summary>
            public float Kapa; public float Einl; public float Etyp;
            public float Tfak; public float Tlitz; public float Ar; public float Dz; public float Uz;
            public fixed float Valm[4]; // 16 bytes
            public fixed int Text[17];  // 68 bytes
        }
    }
}
