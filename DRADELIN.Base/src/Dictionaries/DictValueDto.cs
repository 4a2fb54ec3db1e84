/*
 * Holds one dictionary entry as plain settable properties with no logic, checks or defaults of its
 * own, so strings start as null and numbers and the flag as zero or false until they are set.
 */
namespace DRADELIN.Base.Dictionaries
{
    /// <summary>
    /// Транспортный объект элемента справочника
    /// </summary>
    public class DictValueDto
    {
        public string Title { get; set; }
        public string Code { get; set; }
        public string ColorCode { get; set; }
        public long Index { get; set; }
        public bool IsSystem { get; set; }
        public long LeftBorder { get; set; }
        public long RightBorder { get; set; }
        public double Value1 { get; set; }
        public double Value2 { get; set; }
        public string Value3 { get; set; }
        public string Value4 { get; set; }
    }
}
