using System.Collections.Generic;

namespace DRADELIN.Base.Dictionaries
{
    /// <summary>
    /// Транспортный объект справочника с его элементами
    /// </summary>
    public class DictInfoDto
    {
        public string Code { get; set; }
        public string Title { get; set; }
        public bool IsSystem { get; set; }
        public List<DictValueDto> Values { get; set; }
    }
}
