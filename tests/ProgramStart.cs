using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Tests
{
    /// <summary>
    /// The static state of the game's assemblies (PeltaRen, HotFix_Project) as a new program starts with it: each type's
    /// static fields as its field initializers leave them, read once before the first test. Restore() puts them back, so no
    /// test sees what an earlier one left (selected tabs, map fields, caches, the channel socket, ...).
    /// </summary>
    internal static class ProgramStart
    {
        private static List<(FieldInfo field, object value)> fields;
        private static List<(object collection, ArrayList items)> collections;

        /// <summary>
        /// The first call must come before any test changes static state: it only records that
        /// state, and later calls put it back.
        /// </summary>
        public static void Restore()
        {
            if (fields == null)
            {
                Read();
                return;
            }
            // Fields go back first, so a collection a test swapped out is its start instance again
            // before its contents are refilled.
            foreach (var (field, value) in fields)
            {
                field.SetValue(null, value);
            }
            foreach (var (collection, items) in collections)
            {
                // Collections are cleared and refilled in place, so anything holding the instance,
                // readonly fields included, sees the start contents.
                collection.GetType().GetMethod("Clear", Type.EmptyTypes).Invoke(collection, null);
                foreach (object item in items)
                {
                    if (collection is IDictionary d) d.Add(((DictionaryEntry)item).Key, ((DictionaryEntry)item).Value);
                    else if (collection is IList l) l.Add(item);
                    else collection.GetType().GetMethod("Add").Invoke(collection, new[] { item });
                }
            }
        }

        private static void Read()
        {
            fields = new List<(FieldInfo, object)>();
            collections = new List<(object, ArrayList)>();
            foreach (Assembly assembly in new[] { typeof(PeltaRen.GlobalCache).Assembly, typeof(HotFix_Project.GyUtils).Assembly })
            {
                foreach (Type type in assembly.GetTypes())
                {
                    // a type with a written static constructor loads its state once, at first use (quest marks from the
                    // Wz data, the resource list from the settings): it is left to run when the code first needs it
                    if (type.IsGenericTypeDefinition || type.IsDefined(typeof(CompilerGeneratedAttribute))
                        || type.TypeInitializer != null && (type.Attributes & TypeAttributes.BeforeFieldInit) == 0)
                    {
                        continue;
                    }
                    // This forces the field initializers to run, so the values read are the start
                    // ones; a type whose initializer throws is left out.
                    try { RuntimeHelpers.RunClassConstructor(type.TypeHandle); }
                    catch (TypeInitializationException) { continue; }
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Constants have no storage. Compiler-generated fields are skipped, except
                        // auto-property backing fields, which hold the property values.
                        if (field.IsLiteral || field.IsDefined(typeof(CompilerGeneratedAttribute)) && !field.Name.EndsWith("k__BackingField"))
                        {
                            continue;
                        }
                        object value = field.GetValue(null);
                        // Readonly fields keep their instance; only their contents, if a
                        // collection, are restored.
                        if (!field.IsInitOnly)
                        {
                            fields.Add((field, value));
                        }
                        // collections (not arrays) hold program state in place: keep their start contents
                        if (value is IEnumerable items && !(value is Array) && (value is IList || value is IDictionary || IsSet(value.GetType())))
                        {
                            collections.Add((value, CopyOf(items)));
                        }
                    }
                }
            }
        }

        private static bool IsSet(Type type) =>
            type.IsGenericType && type.GetGenericTypeDefinition() == typeof(HashSet<>);

        /// <summary>
        /// The copy is shallow: an item a test changes in place stays changed.
        /// </summary>
        private static ArrayList CopyOf(IEnumerable items)
        {
            var copy = new ArrayList();
            if (items is IDictionary d)
            {
                foreach (DictionaryEntry entry in d) copy.Add(entry);
            }
            else
            {
                foreach (object item in items) copy.Add(item);
            }
            return copy;
        }
    }
}
