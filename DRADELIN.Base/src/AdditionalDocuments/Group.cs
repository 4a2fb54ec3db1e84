/*
 * Describes a document group and the pack aliases and names it belongs to.
 */
using System.Diagnostics;
using Newtonsoft.Json;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.AdditionalDocuments
{
    [DebuggerDisplay("{Name}, pack aliases: {PackAliasesString}, pack names: {PackNamesString}")]
    public class Group
    {
        public string Name { set; get; }

        public string[] PackAlias { set; get; }

        [JsonIgnore]
        public string PackAliasesString => CommonTools.JoinSeparator(PackAlias, "|");

        [JsonIgnore]
        public bool AnyPack => PackAlias.Length == 0;

        public string[] PackName { set; get; }

        [JsonIgnore]
        public string PackNamesString => CommonTools.JoinSeparator(PackName, "; ");
    }
}
