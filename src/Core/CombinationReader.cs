/*
 * Reads every design-combination rule from the database into Rule objects. Read first lists the
 * keys to find the rule numbers. It then reads each rule's key with GetRaw until a non-zero
 * status, filling the name, action members and load-case factors by record type. Finally it builds
 * Formula from the members.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ALNOVIO.GH.Core
{
    /// <summary>
    /// Design-combination rules (KWH 14), one key per rule number. Records by type (word 0):
    ///   0  rule header: char[17] name at byte 4
    ///   1  action: GamU, GamF, Psi0 as floats at words 1-3, char[4] action name at byte 16
    ///   2  load case: number at word 1, factor as float at word 2
    /// </summary>
    public static class CombinationReader
    {
        public sealed class Member
        {
            public string Name = "";
            public double GamU, GamF, Psi0;
        }

        public sealed class Rule
        {
            public int Nr;
            public string Name = "";
            /// <summary>Σ (γsup/γinf)·Action, e.g. "(1.35/1)·G + (1.5/0)·Q".</summary>
            public string Formula = "";
            public readonly List<Member> Members = new List<Member>();
            public readonly List<(int nr, double factor)> LoadCases = new List<(int, double)>();
        }

        static int I(byte[] b, int o) => BitConverter.ToInt32(b, o);
        static float F(byte[] b, int o) => BitConverter.ToSingle(b, o);

        public static List<Rule> Read(CdbWrapper cdb)
        {
            // Key number 0 is skipped, Distinct drops a number listed twice, and the rules come
            // out in ascending order: keys 3, 1, 3 give rules 1 and 3.
            var keys = cdb.EnumerateKeys().Where(k => k.kwh == 14 && k.no > 0).Select(k => k.no)
                          .Distinct().OrderBy(x => x).ToList();
            var rules = new List<Rule>(keys.Count);
            var buf = new byte[4096];
            foreach (int nr in keys)
            {
                var r = new Rule { Nr = nr };
                while (cdb.GetRaw(14, nr, buf, out int len, 1) == 0)
                {
                    // A record too short for its type word is skipped, but the loop still moves on
                    // to the next record.
                    if (len < 4) continue;
                    switch (I(buf, 0))
                    {
                        case 0:
                            // The count passed to Txt is capped at 17 and at the whole 4-byte
                            // words left after byte 4, so a 40-byte record gives (40-4)/4 = 9.
                            r.Name = StructuralReader.Txt(buf, 4, Math.Min(17, (len - 4) / 4));
                            break;
                        case 1:
                            // An action record under 16 bytes lacks its three factors and is
                            // dropped.
                            if (len >= 16)
                                r.Members.Add(new Member
                                {
                                    GamU = F(buf, 4), GamF = F(buf, 8), Psi0 = F(buf, 12),
                                    Name = StructuralReader.Txt(buf, 16, Math.Min(4, (len - 16) / 4))
                                });
                            break;
                        case 2:
                            if (len >= 12) r.LoadCases.Add((I(buf, 4), F(buf, 8)));
                            break;
                    }
                }
                // Factors print with at most two decimals, so GamU 1.35 and GamF 1 on action G
                // give (1.35/1)·G. A rule with no actions gets an empty formula.
                r.Formula = string.Join(" + ", r.Members.Select(m => $"({m.GamU:0.##}/{m.GamF:0.##})·{m.Name}"));
                rules.Add(r);
            }
            return rules;
        }
    }
}
