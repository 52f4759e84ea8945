/*
 * Rewrites imported {{...}} tokens so the ids inside them point to the objects created by the
 * import. The third character of a token picks its type: '#' for a class, '$' for a parameter
 * group, and anything else for a parameter. A negative parameter id packs a group and a parameter
 * as -(group*1000+parameter), so -12005 means group 12, parameter 5. ReplaceId is the callback for
 * each Match: it reads the id, asks IImportContext.FindNewObject for the new one, and writes the
 * token back.
 */
using System.Text.RegularExpressions;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Data
{
    public class ImportedIdEvaluator
    {
        private readonly IImportContext _context;

        public const string Pattern = @"(\{\{)+([\$#]?d?-?)+(\d)+(}})";

        public ImportedIdEvaluator(IImportContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Reports which object a token refers to without mapping it. For "{{-12005}}" it returns
        /// 12 with type ParameterGroup, because 12005 / 1000 drops the parameter part.
        /// </summary>
        public static int GetUsedId(Match match, out ImportedObjectType type)
        {
            int id = GetId(match, out type);
            if (id < 0 && type == ImportedObjectType.Parameter)
            {
                id = -id / 1000;
                type = ImportedObjectType.ParameterGroup;
            }

            return id;
        }

        public string ReplaceId(Match match)
        {
            int id = GetId(match, out ImportedObjectType type);
            // A 'd' right after the type marker yields id 0, so such a token is returned unchanged
            // and is not mapped again.
            if (id == 0)
            {
                return match.Value;
            }

            int newId = GetNewId(type, id);
            // When no new object is found, the old id is kept and a 'd' is added. For example,
            // "{{#17}}" becomes "{{#42}}" if class 17 maps to 42, and "{{#d17}}" if it maps to
            // nothing.
            return "{{" + GetTypePrefix(type) + (newId == 0 ? "d" : "") + (newId != 0 ? newId : id) + "}}";
        }

        private static int GetId(Match match, out ImportedObjectType type)
        {
            switch (match.Value[2])
            {
                case '#':
                    type = ImportedObjectType.Class;
                    break;
                case '$':
                    type = ImportedObjectType.ParameterGroup;
                    break;
                default:
                    type = ImportedObjectType.Parameter;
                    break;
            }

            // A parameter token has no type marker, so its number starts at index 2. Substring
            // drops the two closing braces, so "{{$7}}" gives Substring(3, 1) = "7" and
            // "{{-12005}}" gives "-12005".
            int start = type == ImportedObjectType.Parameter ? 2 : 3;
            return match.Value[start] == 'd' ? 0 :
                int.Parse(match.Value.Substring(start, match.Value.Length - 2 - start));
        }

        private int GetNewId(ImportedObjectType type, int id)
        {
            if (id < 0 && type == ImportedObjectType.Parameter)
            {
                // Only the group is looked up. With group 12 mapped to 30 and parameter 5, the
                // result is -30005, and an unmapped group gives 0.
                int groupId = -id / 1000;
                int parameterId = -id % 1000;
                groupId = _context.FindNewObject(groupId, ImportedObjectType.ParameterGroup);
                return groupId == 0 ? 0 : -(groupId * 1000 + parameterId);
            }

            return _context.FindNewObject(id, type);
        }

        private static string GetTypePrefix(ImportedObjectType type)
        {
            switch (type)
            {
                case ImportedObjectType.Parameter:
                    return "";
                case ImportedObjectType.ParameterGroup:
                    return "$";
                case ImportedObjectType.Class:
                    return "#";
                default:
                    // GetId yields only these three types, so this branch is reached only when a
                    // type comes from GetUsedId callers or other code.
                    throw new System.NotSupportedException(type.EnumToString());
            }
        }
    }
}
