/*
 * Produces parameter name arrays for generated members, in the same positions as the type arrays
 * that ParameterTypesExtensions builds for the same call shapes. The plain lists copy the method's
 * parameter names, optionally with one extra name at either end. The message variants return fixed
 * names for the message, stream and context slots.
 */
using System;

namespace SelroLia.DOCs.RPC.Generator
{
    public static class ParameterNamesExtensions
    {
        public static string[] GetParameterNames(this ServiceMethod method)
        {
            // A method with no parameters gets the shared empty array instead of a new one.
            if (method.Parameters.Count == 0)
                return Array.Empty<string>();

            string[] names = new string[method.Parameters.Count];

            for (int i = 0; i < method.Parameters.Count; ++i)
            {
                names[i] = method.Parameters[i].Name;
            }

            return names;
        }

        public static string[] GetParameterNames(this ServiceMethod method, string lastName)
        {
            string[] names = new string[method.Parameters.Count + 1];

            for (int i = 0; i < method.Parameters.Count; ++i)
            {
                names[i] = method.Parameters[i].Name;
            }

            // The extra name goes after all parameters, so (a, b) with "context" becomes a, b,
            // context.
            names[method.Parameters.Count] = lastName;

            return names;
        }

        public static string[] GetParameterNamesWithFirst(this ServiceMethod method, string firstName)
        {
            string[] names = new string[method.Parameters.Count + 1];

            names[0] = firstName;

            for (int i = 0; i < method.Parameters.Count; ++i)
            {
                names[i + 1] = method.Parameters[i].Name;
            }

            return names;
        }

        /// <summary>
        /// The names line up with GetRequestMessageParameters, and a method with no parameters has
        /// no message slot.
        /// </summary>
        public static string[] GetRequestMessageNames(this ServiceMethod method)
        {
            if (method.Parameters.Count == 0)
                return new string[] { "stream", "context" };

            return new string[] { "message", "stream", "context" };
        }

        /// <summary>
        /// The names line up with GetResponseMessageParameters: the context alone, or the message
        /// followed by the context.
        /// </summary>
        public static string[] GetResponseMessageNames(this ServiceMethod method)
        {
            if (method.Parameters.Count == 0)
                return new string[] { "context" };

            return new string[] { "message", "context" };
        }
    }
}
