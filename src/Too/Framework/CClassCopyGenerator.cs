using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// The framework's class copier (the field-by-field copies of CPredictionCopy are its kind). CompareEverything checks
// that a replay gives the court back as it was: called without a record, it records every value reachable from Root
// through the game's own classes, structs and arrays (Unity objects are left aside); called with one, it records
// again and logs the values that differ. It returns the new record.
internal static class CClassCopyGenerator
{
    private const BindingFlags es_Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    internal static List<object> CompareEverything(object Root, List<object> Saved)
    {
        List<object> Values = new List<object>();
        List<string> Paths = new List<string>();
        Record(Root, "m_Court", Values, Paths, new HashSet<object>(ReferenceEqualityComparer.Instance));
        if (Saved != null)
        {
            int NbDiff = 0;
            for (int i = 0; i < Values.Count; i++)
            {
                if (i < Saved.Count && Equals(Values[i], Saved[i]))
                    continue;
                if (NbDiff++ < 20)
                    Debug.LogWarningFormat("Replay: {0} is {1}, was {2}\n", Paths[i], Values[i], i < Saved.Count ? Saved[i] : "(none)");
            }
            if (NbDiff > 0 || Saved.Count != Values.Count)
                Debug.LogWarningFormat("Replay: {0} values differ from before the replay\n", NbDiff);
        }
        return Values;
    }

    private static void Record(object Obj, string Path, List<object> Values, List<string> Paths, HashSet<object> Seen)
    {
        if (Obj == null || Obj is UnityEngine.Object || Obj is Delegate || Obj is System.Threading.Thread)
            return;
        Type T = Obj.GetType();
        if (T.IsPrimitive || T.IsEnum || Obj is string || Obj is decimal)
        {
            Values.Add(Obj);
            Paths.Add(Path);
            return;
        }
        if (!T.IsValueType && !Seen.Add(Obj))
            return;
        if (Obj is IList List)
        {
            for (int i = 0; i < List.Count; i++)
                Record(List[i], Path + "[" + i + "]", Values, Paths, Seen);
            return;
        }
        if (T.Assembly != typeof(CClassCopyGenerator).Assembly && !T.IsValueType)
            return;
        for (; T != null && T != typeof(object); T = T.BaseType)
            foreach (FieldInfo F in T.GetFields(es_Fields | BindingFlags.DeclaredOnly))
                Record(F.GetValue(Obj), Path + "." + F.Name, Values, Paths, Seen);
    }
}
