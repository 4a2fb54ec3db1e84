/*
 * Declares the enumerations that the core passes between its entity, query, search and XML code.
 * Each one is a plain set of named integer codes with no behaviour. Several enumerations give a
 * second name to an existing value. Such pairs compare equal, and turning the number back into a
 * name may give either of the two.
 */
using System;

namespace Tortalor.Aquilon2.Core
{
    public enum AggrTypes
    {
        Sum = 0,
        Avg = 1,
        Max = 2,
        Min = 3,
    }

    public enum CatalogType
    {
        None = 0,
        Revisioned = 1,
    }

    /// <summary>
    /// SortIndex is 0, and each other built-in field counts down from -1 to -24, so no field code
    /// is positive. None is int.MinValue, far below any of them.
    /// </summary>
    public enum DbItemField
    {
        SortIndex = 0,
        Title = -1,
        Alias = -2,
        Description = -3,
        CreationDate = -4,
        LastModification = -5,
        OwnerId = -6,
        IsSystem = -7,
        ID = -8,
        GroupId = -9,
        ParentId = -10,
        MetaTitle = -11,
        MetaDescription = -12,
        MetaKeywords = -13,
        RandomSort = -14,
        RevisionId = -15,
        Status = -16,
        Name = -17,
        Text = -18,
        Url = -19,
        KeyWords = -20,
        ShortDescription = -21,
        ProductNumber = -22,
        /// <summary>
        /// Rating of the item and the number of its votes: they have no column of the item row.
        /// </summary>
        RatingValue = -23,
        RatingVotes = -24,
        /// <summary>
        /// Random is the same value as RandomSort, -14, so the two are interchangeable.
        /// </summary>
        Random = RandomSort,
        None = int.MinValue,
    }

    /// <summary>
    /// Catalogs of the program's items: requests (14), contracts (16) and the settings catalog
    /// that holds the investors' group (17).
    /// </summary>
    public enum ItemTypes
    {
        Request = 14,
        Contract = 16,
        InvestorsFactory = 17,
    }

    /// <summary>
    /// Numbering starts at 1, so 0 names no kind of entity.
    /// </summary>
    public enum DbItems
    {
        Item = 1,
        Group = 2,
        Catalog = 3,
        Property = 4,
        PropertiesGroup = 5,
    }

    /// <summary>
    /// Property clones pass _metaStatus through unchanged, so a copy keeps its source's status.
    /// </summary>
    public enum EntityMetaStatus
    {
        IsNew = 0,
        IsUpdated = 1,
        IsLoaded = 2,
        IsSaved = 3,
    }

    public enum HolderStatus
    {
        All = 0,
        Active = 1,
        Deleted = 2,
        Revision = 3,
    }

    public enum LinkPropertyType
    {
        None = 0,
        PrimaryLink = 1,
        SecondaryLink = 2,
    }

    /// <summary>
    /// Full and the Cyrillic-named member are both aliases of AllProperties (3), and FLAT equals
    /// None (0).
    /// </summary>
    public enum LoadingType
    {
        None = 0,
        GlobalProperties = 1,
        LocalProperties = 2,
        AllProperties = 3,
        MainProperties = 4,
        Full = AllProperties,
        Полный = AllProperties,
        FLAT = None,
    }

    /// <summary>
    /// AND is 0, so a field of this type that was never set holds AND.
    /// </summary>
    [Serializable]
    public enum LogicOperators
    {
        AND = 0,
        OR = 1,
        ANDNOT = 2,
        ORNOT = 3,
    }

    public enum PermissionTypes
    {
        None = 0,
        Read = 1,
        Write = 2,
        Full = 3,
    }

    /// <summary>
    /// The codes run from 0 to 28 without gaps. XMLProperty is 27 and DecimalProperty is 28; these
    /// are the codes that the matching property classes pass to Init.
    /// </summary>
    public enum PropertyType
    {
        IntegerProperty = 0,
        StringProperty = 1,
        BooleanProperty = 2,
        ImageProperty = 3,
        DateTimeProperty = 4,
        DoubleProperty = 5,
        FileProperty = 6,
        DictionaryProperty = 7,
        LinkCollectionProperty = 8,
        PasswordProperty = 9,
        EMailProperty = 10,
        UIDProperty = 11,
        LinkProperty = 12,
        TextProperty = 13,
        ComputeProperty = 14,
        DateProperty = 15,
        ObjectProperty = 16,
        BinaryProperty = 17,
        TagProperty = 18,
        GeoProperty = 19,
        FilterProperty = 20,
        AddressProperty = 21,
        URLProperty = 22,
        ArrayProperty = 23,
        CustomStringProperty = 24,
        LongPairProperty = 25,
        ArticleProperty = 26,
        XMLProperty = 27,
        DecimalProperty = 28,
    }

    [Serializable]
    public enum SearchSign
    {
        Greater = 0,
        Lower = 1,
        Equal = 2,
        LIKE = 3,
        NotEqual = 4,
        GreaterOrEqual = 5,
        LowerOrEqual = 6,
        In = 7,
        NotIn = 8,
    }

    /// <summary>
    /// OnlyID is 0, so a field of this type that was never set holds OnlyID.
    /// </summary>
    public enum SelectionType
    {
        OnlyID = 0,
        DbItemProperties = 1,
    }

    public enum SortModes
    {
        ASC = 0,
        DESC = 1,
    }

    [Serializable]
    public enum TableJoinModifiers
    {
        Comma = 0,
        Join = 1,
        LeftJoin = 2,
        RightJoin = 3,
        FullJoin = 4,
    }

    [Serializable]
    public enum TableTypes
    {
        Items = 0,
        Groups = 1,
        ItemsLinks = 2,
        ItemData = 3,
        Properties = 4,
        PropertiesGroups = 5,
    }

    public enum UserInfoType
    {
        Email = 0,
        Login = 1,
        Guid = 2,
    }

    public enum ViewTypes
    {
        HtmlText = 0,
        PlainText = 1,
    }
}
