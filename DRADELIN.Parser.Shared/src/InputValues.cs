/*
 * Holds the input data for a check and the result model that parsers return. InputValues stores
 * details about a main person, a client, a notarius and a vehicle as strings. Its getters turn
 * empty values into the shared EmptyValueString, and Render and PostParams read those getters to
 * fill a %tag% template or build a key=value string joined by &. Results form a tree of DataField
 * objects: TableField adds columns and rows, and FieldSet nests further fields. DataResult holds
 * the root fields, and the Compare overrides walk that tree recursively to decide whether two
 * results carry the same data. Formats supplies the JSON settings that keep the concrete field
 * types when such trees are serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRADELIN.Parser.Shared
{
    /// <summary>
    /// Every backing field starts as an empty string, so a new instance reports nothing set.
    /// Setters store whatever they receive, including null, and getters treat null and empty alike.
    /// </summary>
    public class InputValues
    {
        /// <summary>
        /// The notarius and dover fields are read together by DoverDataExists, which also needs the
        /// three name parts of the main person.
        /// </summary>
        protected string _notariusFirstName = "";
        protected string _notariusLastName = "";
        protected string _notariusMiddleName = "";
        protected string _doverNumber = "";
        protected string _doverDate = "";
        protected string _firstName = "";
        /// <summary>
        /// Fields with the _Client suffix describe a second person alongside the unsuffixed ones.
        /// FIO_Client and PassportData_Client build their values the same way as FIO and
        /// PassportData.
        /// </summary>
        protected string _firstName_Client = "";
        protected string _inn = "";
        protected string _inn_Client = "";
        protected string _lastName = "";
        protected string _lastName_Client = "";
        protected string _middleName = "";
        protected string _middleName_Client = "";
        protected string _birthdayDate = "";
        protected string _birthdayDate_Client = "";
        protected string _passportIssueDate = "";
        protected string _passportIssueDate_Client = "";
        protected string _passSeria = "";
        protected string _passSeria_Client = "";
        protected string _passNumber = "";
        protected string _passNumber_Client = "";
        protected string _driverLicence = "";
        protected string _driverLicenceDate = "";
        protected string _sts = "";
        protected string _autoNumber = "";
        protected string _autoRegion = "";
        protected string _vin = "";
        /// <summary>
        /// SetField substitutes this whenever a template value is null or empty, so Render never
        /// leaves a known tag blank.
        /// </summary>
        protected string _noDataValue = "нет данных";
        /// <summary>
        /// Every getter returns this when its backing field is null or empty. It is static and
        /// writable, so changing it affects all instances. While it stays empty, Render still puts
        /// _noDataValue into such tags, because SetField then sees an empty value.
        /// </summary>
        public static string EmptyValueString = ""; /// Что можно использовать в качестве пустого значения

        /// <summary>
        /// True only when all eight fields checked below are non-empty. A single missing part, for
        /// example an empty notarius middle name, makes it false.
        /// </summary>
        public bool DoverDataExists
        {
            get
            {
                bool result = false;

                if (!string.IsNullOrEmpty(_notariusLastName) &&
                    !string.IsNullOrEmpty(_notariusFirstName) &&
                    !string.IsNullOrEmpty(_notariusMiddleName) &&
                    !string.IsNullOrEmpty(_doverDate) &&
                    !string.IsNullOrEmpty(_doverNumber) &&
                    !string.IsNullOrEmpty(_firstName) &&
                    !string.IsNullOrEmpty(_lastName) &&
                    !string.IsNullOrEmpty(_middleName))
                    result = true;

                return result;
            }
        }
        /// <summary>
        /// Needs only the client's first and last names. The client's middle name, passport and Inn
        /// are not checked.
        /// </summary>
        public bool ClientDataExists
        {
            get
            {
                bool result = false;

                if (!string.IsNullOrEmpty(_firstName_Client) &&
                    !string.IsNullOrEmpty(_lastName_Client))
                    result = true;

                return result;
            }
        }

        public string NotariusFirstName
        {
            // All simple getters below follow this pattern: a null or empty backing field is
            // reported as EmptyValueString, never as null.
            get
            { if (!string.IsNullOrEmpty(_notariusFirstName)) return _notariusFirstName; else return EmptyValueString; }
            set
            { _notariusFirstName = value; }
        }
        public string NotariusLastName
        {
            get
            { if (!string.IsNullOrEmpty(_notariusLastName)) return _notariusLastName; else return EmptyValueString; }
            set
            { _notariusLastName = value; }
        }
        public string NotariusMiddleName
        {
            get
            { if (!string.IsNullOrEmpty(_notariusMiddleName)) return _notariusMiddleName; else return EmptyValueString; }
            set
            { _notariusMiddleName = value; }
        }
        public string DoverNumber
        {
            get
            { if (!string.IsNullOrEmpty(_doverNumber)) return _doverNumber; else return EmptyValueString; }
            set
            { _doverNumber = value; }
        }
        public string DoverDate
        {
            get
            { if (!string.IsNullOrEmpty(_doverDate)) return _doverDate; else return EmptyValueString; }
            set
            { _doverDate = value; }
        }
        public string FirstName
        {
            get
            { if (!string.IsNullOrEmpty(_firstName)) return _firstName; else return EmptyValueString; }
            set
            { _firstName = value; }
        }
        public string FirstName_Client
        {
            get
            { if (!string.IsNullOrEmpty(_firstName_Client)) return _firstName_Client; else return EmptyValueString; }
            set
            { _firstName_Client = value; }
        }
        /// <summary>
        /// Built from the raw backing fields rather than the getters, so EmptyValueString plays no
        /// part. The result is the last name, then the first letter of the first and middle names,
        /// each followed by a dot. For example, last name Lee, first name Ann and middle name Kay
        /// give Lee A. K.; with no middle name the result is Lee A., and with every part empty it
        /// is an empty string.
        /// </summary>
        public string FIO
        {
            get
            {
                string fio = _lastName;
                // Only the first character is kept, so each given name shrinks to a single
                // initial.
                if (!string.IsNullOrEmpty(_firstName) && _firstName.Length > 0)
                    fio += " " + _firstName[0].ToString() + ".";
                if (!string.IsNullOrEmpty(_middleName) && _middleName.Length > 0)
                    fio += " " + _middleName[0].ToString() + ".";

                return fio;
            }
        }
        /// <summary>
        /// Same construction as FIO, applied to the _Client fields.
        /// </summary>
        public string FIO_Client
        {
            get
            {
                string fio = _lastName_Client;
                if (!string.IsNullOrEmpty(_firstName_Client) && _firstName_Client.Length > 0)
                    fio += " " + _firstName_Client[0].ToString() + ".";
                if (!string.IsNullOrEmpty(_middleName_Client) && _middleName_Client.Length > 0)
                    fio += " " + _middleName_Client[0].ToString() + ".";

                return fio;
            }
        }
        public string Inn
        {
            get
            { if (!string.IsNullOrEmpty(_inn)) return _inn; else return EmptyValueString; }
            set
            { _inn = value; }
        }
        public string Inn_Client
        {
            get
            { if (!string.IsNullOrEmpty(_inn_Client)) return _inn_Client; else return EmptyValueString; }
            set
            { _inn_Client = value; }
        }
        public string LastName
        {
            get
            { if (!string.IsNullOrEmpty(_lastName)) return _lastName; else return EmptyValueString; }
            set
            { _lastName = value; }
        }
        public string LastName_Client
        {
            get
            { if (!string.IsNullOrEmpty(_lastName_Client)) return _lastName_Client; else return EmptyValueString; }
            set
            { _lastName_Client = value; }
        }
        public string MiddleName
        {
            get
            { if (!string.IsNullOrEmpty(_middleName)) return _middleName; else return EmptyValueString; }
            set
            { _middleName = value; }
        }
        public string MiddleName_Client
        {
            get
            { if (!string.IsNullOrEmpty(_middleName_Client)) return _middleName_Client; else return EmptyValueString; }
            set
            { _middleName_Client = value; }
        }
        public string BirthdayDate
        {
            get
            { if (!string.IsNullOrEmpty(_birthdayDate)) return _birthdayDate; else return EmptyValueString; }
            set
            { _birthdayDate = value; }
        }
        public string BirthdayDate_Client
        {
            get
            { if (!string.IsNullOrEmpty(_birthdayDate_Client)) return _birthdayDate_Client; else return EmptyValueString; }
            set
            { _birthdayDate_Client = value; }
        }
        public string PassportIssueDate
        {
            get
            { if (!string.IsNullOrEmpty(_passportIssueDate)) return _passportIssueDate; else return EmptyValueString; }
            set
            { _passportIssueDate = value; }
        }
        public string PassportIssueDate_Client
        {
            get
            { if (!string.IsNullOrEmpty(_passportIssueDate_Client)) return _passportIssueDate_Client; else return EmptyValueString; }
            set
            { _passportIssueDate_Client = value; }
        }
        public string PassSeria
        {
            get
            { if (!string.IsNullOrEmpty(_passSeria)) return _passSeria; else return EmptyValueString; }
            set
            { _passSeria = value; }
        }
        public string PassSeria_Client
        {
            get
            { if (!string.IsNullOrEmpty(_passSeria_Client)) return _passSeria_Client; else return EmptyValueString; }
            set
            { _passSeria_Client = value; }
        }
        public string PassNumber
        {
            get
            { if (!string.IsNullOrEmpty(_passNumber)) return _passNumber; else return EmptyValueString; }
            set
            { _passNumber = value; }
        }
        public string PassNumber_Client
        {
            get
            { if (!string.IsNullOrEmpty(_passNumber_Client)) return _passNumber_Client; else return EmptyValueString; }
            set
            { _passNumber_Client = value; }
        }
        /// <summary>
        /// Joins series and number with one space, but only when both are present. For example,
        /// series 1234 and number 567890 give 1234 567890. If either part is missing, the whole
        /// value is EmptyValueString rather than a half-filled string.
        /// </summary>
        public string PassportData
        {
            get
            {
                if (!string.IsNullOrEmpty(_passSeria) && !string.IsNullOrEmpty(_passNumber))
                    return _passSeria + " " + _passNumber;
                else
                    return EmptyValueString;
            }
        }
        public string PassportData_Client
        {
            get
            {
                if (!string.IsNullOrEmpty(_passSeria_Client) && !string.IsNullOrEmpty(_passNumber_Client))
                    return _passSeria_Client + " " + _passNumber_Client;
                else
                    return EmptyValueString;
            }
        }
        public string DriverLicence
        {
            get
            { if (!string.IsNullOrEmpty(_driverLicence)) return _driverLicence; else return EmptyValueString; }
            set
            { _driverLicence = value; }
        }
        public string DriverLicenceDate
        {
            get
            { if (!string.IsNullOrEmpty(_driverLicenceDate)) return _driverLicenceDate; else return EmptyValueString; }
            set
            { _driverLicenceDate = value; }
        }
        public string Sts
        {
            get
            { if (!string.IsNullOrEmpty(_sts)) return _sts; else return EmptyValueString; }
            set
            { _sts = value; }
        }
        public string AutoNumber
        {
            get
            {
                if (!string.IsNullOrEmpty(_autoNumber))
                    return _autoNumber;
                else
                    return EmptyValueString;
            }
            set
            { _autoNumber = value; }
        }
        public string AutoRegion
        {
            get
            { if (!string.IsNullOrEmpty(_autoRegion)) return _autoRegion; else return EmptyValueString; }
            set
            { _autoRegion = value; }
        }
        /// <summary>
        /// Concatenates number and region with no separator, and only when both are set. For
        /// example, X123 and 45 give X12345.
        /// </summary>
        public string AutoGosNumber
        {
            get
            {
                // The check reads the backing fields, so the getters called next always return the
                // stored values here and never EmptyValueString.
                if (!string.IsNullOrEmpty(_autoNumber) && !string.IsNullOrEmpty(_autoRegion))
                    return AutoNumber + AutoRegion;
                else
                    return EmptyValueString;
            }
        }
        public string Vin
        {
            get
            { if (!string.IsNullOrEmpty(_vin)) return _vin; else return EmptyValueString; }
            set
            { _vin = value; }
        }

        /// <summary>
        /// Replaces every occurrence of %tag% in the template with value, matching case exactly. A
        /// null or empty value is replaced by _noDataValue instead. A tag absent from the template
        /// leaves the template unchanged.
        /// </summary>
        protected string SetField(string template, string tag, string value)
        {
            string result = template;

            if (string.IsNullOrEmpty(value))
                value = _noDataValue;

            result = result.Replace("%" + tag + "%", value);

            return result;
        }

        /// <summary>
        /// Fills only seven tags, each from its getter: firstName, lastName, middleName,
        /// birtdayDate, sts, vin and regNumber. Any other %...% tag stays in the output as written.
        /// For example, Hello %firstName% with an empty first name becomes Hello followed by
        /// _noDataValue.
        /// </summary>
        public string Render(string template)
        {
            string result = template;

            result = SetField(result, "firstName", FirstName);
            result = SetField(result, "lastName", LastName);
            result = SetField(result, "middleName", MiddleName);
            // The tag name is birtdayDate, so a template must use exactly that spelling to receive
            // the birthday.
            result = SetField(result, "birtdayDate", BirthdayDate);
            result = SetField(result, "sts", Sts);
            result = SetField(result, "vin", Vin);
            // regNumber comes from AutoGosNumber, so it falls back to _noDataValue unless both
            // number and region are set.
            result = SetField(result, "regNumber", AutoGosNumber);

            return result;
        }

        /// <summary>
        /// Builds a key=value string joined by &amp;, reading every value through its getter.
        /// Missing values therefore appear as EmptyValueString, giving LastName=&amp;FirstName=...
        /// on a fresh instance. Number is AutoNumber followed directly by AutoRegion, without the
        /// both-present check that AutoGosNumber applies.
        /// </summary>
        public string PostParams
        {
            get
            {
                return
                    "LastName=" + LastName +
                    "&FirstName=" + FirstName +
                    "&MiddleName=" + MiddleName +
                    "&Birthday=" + BirthdayDate +
                    "&PassNumber=" + PassNumber +
                    "&PassSeria=" + PassSeria +
                    "&PassportIssueDate=" + PassportIssueDate +
                    "&VIN=" + Vin +
                    "&STS=" + Sts +
                    "&DriverLicence=" + DriverLicence +
                    "&DriverLicenceDate=" + DriverLicenceDate +
                    "&Number=" + AutoNumber + AutoRegion +
                    "&LastName_Client=" + LastName_Client +
                    "&FirstName_Client=" + FirstName_Client +
                    "&MiddleName_Client=" + MiddleName_Client +
                    "&BirthdayDate_Client=" + BirthdayDate_Client +
                    "&PassNumber_Client=" + PassNumber_Client +
                    "&PassSeria_Client=" + PassSeria_Client +
                    "&PassportIssueDate_Client=" + PassportIssueDate_Client +
                    "&DoverDate=" + DoverDate +
                    "&DoverNumber=" + DoverNumber +
                    "&NotariusFirstName=" + NotariusFirstName +
                    "&NotariusLastName=" + NotariusLastName +
                    "&NotariusMiddleName=" + NotariusMiddleName;
            }
        }
    }

    /// <summary>
    /// Base for a parser's outcome. The public fields carry the raw response, the error texts and
    /// the server-error flag, while each derived class supplies the abstract properties. All
    /// abstract members are marked JsonIgnore, so Newtonsoft.Json writes only the plain fields and
    /// none of the computed values.
    /// </summary>
    public abstract class ParserResult
    {
        public string OriginalResponse = "";
        public string ErrorText = "";
        public string OriginalError = "";
        public string SourceCode = "";
        public string DependencyResult = "";
        public bool ServerError = false;
        [Newtonsoft.Json.JsonIgnore]
        public abstract bool DataError { get; }
        [Newtonsoft.Json.JsonIgnore]
        public abstract bool DataNotFound { get; }
        [Newtonsoft.Json.JsonIgnore]
        public abstract string DataErrorText { get; }
        [Newtonsoft.Json.JsonIgnore]
        public abstract bool CaptchaError { get; }
        [Newtonsoft.Json.JsonIgnore]
        public abstract bool AccountBlocked { get; }
        [Newtonsoft.Json.JsonIgnore]
        public abstract DataResultState ResultState { get; }
        [Newtonsoft.Json.JsonIgnore]
        public abstract string ResponseResultText { get; }
        [Newtonsoft.Json.JsonIgnore]
        public abstract string AdditionalData { get; }
        [Newtonsoft.Json.JsonIgnore]
        public abstract List<DataField> Fields { get; }

        public ParserResult()
        {

        }

        /// <summary>
        /// Sets the error-related fields in one step; SourceCode and DependencyResult keep their
        /// empty defaults.
        /// </summary>
        public ParserResult(bool serverError, string errorText, string originalResponse, string originalError)
        {
            ServerError = serverError;
            ErrorText = errorText;
            OriginalResponse = originalResponse;
            OriginalError = originalError;
        }
    }

    /// <summary>
    /// A single named value in a result, and the base of TableField and FieldSet, which share the
    /// same List&lt;DataField&gt;. Compare is virtual so each kind can compare its own extra
    /// content.
    /// </summary>
    public class DataField
    {
        public bool IsUrl = false;
        public string Source = "";
        public string ResponseTime = "";
        public string FieldCode = "";
        public string FieldTitle = "";
        public string FieldValue = "";
        public DataResultState FieldState;

        public DataField()
        {

        }

        /// <summary>
        /// Two fields are equal when obj is not null and Source, FieldCode, FieldTitle and
        /// FieldValue match by ordinal string equality. IsUrl, ResponseTime and FieldState are
        /// ignored, and the runtime type of obj is not checked here. The derived overrides build on
        /// this result.
        /// </summary>
        public virtual bool Compare(DataField obj)
        {
            bool result = false;

            if (obj != null)
                if (Source == obj.Source &&
                    FieldCode == obj.FieldCode &&
                    FieldTitle == obj.FieldTitle &&
                    FieldValue == obj.FieldValue)
                    result = true;

            return result;
        }
    }

    /// <summary>
    /// Values is read by position, the same index that TableField.GetColumnIndex returns for a
    /// column code.
    /// </summary>
    public class TableFieldRow
    {
        public List<string> Values = new List<string>();
        public string ExternalUrl { get; set; } = "";

        public TableFieldRow()
        {

        }

        /// <summary>
        /// Returns an empty string instead of throwing when Values is null or the index is negative
        /// or past the end. So a -1 from a failed GetColumnIndex lookup also yields an empty
        /// string.
        /// </summary>
        public string GetValueByColumnIndex(int index)
        {
            string result = "";

            if (Values != null && index >= 0 && Values.Count > index)
                result = Values[index];

            return result;
        }
    }

    /// <summary>
    /// TableField.Compare compares all four fields of a column. IsImportant defaults to true and
    /// the constructor does not set it.
    /// </summary>
    public class TableColumn
    {
        public string Title = "";
        public string Comment = "";
        public string Code = "";
        public bool IsImportant = true;

        public TableColumn(string title, string comment, string code)
        {
            Title = title;
            Comment = comment;
            Code = code;
        }
    }

    /// <summary>
    /// A table-shaped field: Columns give the code and title of each position, and Rows hold the
    /// values.
    /// </summary>
    public class TableField : DataField
    {
        public bool IsBigDataTable = false;
        public List<TableColumn> Columns = new List<TableColumn>();
        public List<TableFieldRow> Rows = new List<TableFieldRow>();

        public TableField()
        {

        }

        /// <summary>
        /// Searches the columns in order for the first Code that matches exactly. Returns -1 when
        /// none matches or when Columns is null.
        /// </summary>
        public int GetColumnIndex(string columnCode)
        {
            int result = -1;

            if (Columns != null)
                for (int i = 0; i < Columns.Count; i++)
                    if (Columns[i].Code == columnCode)
                    {
                        result = i;

                        break;
                    }

            return result;
        }

        /// <summary>
        /// Equal only if the base fields match, obj is also a TableField and IsBigDataTable agrees.
        /// The columns must match in count and, position by position, in Code, Comment, IsImportant
        /// and Title. The rows must match in count, and each row's values must match in count and
        /// order. The same rows listed in a different order therefore compare unequal.
        /// </summary>
        public override bool Compare(DataField obj)
        {
            bool result = base.Compare(obj);

            if (result)
            {
                if (obj is TableField)
                {
                    if (IsBigDataTable == (obj as TableField).IsBigDataTable)
                    {
                        // Both lists null counts as equal. One null and one not, or different
                        // counts, ends the comparison as unequal before any element is read, which
                        // keeps the indexed access below in range.
                        if ((Columns == null && (obj as TableField).Columns == null) ||
                            (Columns != null && (obj as TableField).Columns != null
                                             && Columns.Count == (obj as TableField).Columns.Count))
                        {
                            if (Columns != null)
                                for (int i = 0; i < Columns.Count; i++)
                                {
                                    if (Columns[i].Code != (obj as TableField).Columns[i].Code ||
                                        Columns[i].Comment != (obj as TableField).Columns[i].Comment ||
                                        Columns[i].IsImportant != (obj as TableField).Columns[i].IsImportant ||
                                        Columns[i].Title != (obj as TableField).Columns[i].Title)
                                    {
                                        result = false;

                                        break;
                                    }
                                }

                            if (result)
                            {
                                if ((Rows == null && (obj as TableField).Rows == null) ||
                                    (Rows != null && (obj as TableField).Rows != null
                                                  && Rows.Count == (obj as TableField).Rows.Count))
                                {
                                    if (Rows != null)
                                        for (int i = 0; i < Rows.Count; i++)
                                        {
                                            // Rows are compared only through their Values;
                                            // ExternalUrl is never compared.
                                            if (Rows[i].Values == null ||
                                                (Rows[i].Values != null && (obj as TableField).Rows[i].Values != null
                                                                        && Rows[i].Values.Count ==
                                                                        (obj as TableField).Rows[i].Values.Count))
                                            {
                                                if (Rows[i].Values != null)
                                                    for (int j = 0; j < Rows[i].Values.Count; j++)
                                                        if (Rows[i].Values[j] != (obj as TableField).Rows[i].Values[j])
                                                        {
                                                            result = false;

                                                            break;
                                                        }

                                                // The inner break leaves only the value loop, so
                                                // this second check is needed to stop the row loop
                                                // as well.
                                                if (!result)
                                                    break;
                                            }
                                            else
                                            {
                                                result = false;

                                                break;
                                            }
                                        }
                                }
                                else
                                {
                                    result = false;
                                }
                            }
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// A group of child fields; a child can itself be a TableField or FieldSet, which gives a tree.
    /// </summary>
    public class FieldSet : DataField
    {
        public List<DataField> Fields = new List<DataField>();

        public FieldSet()
        {

        }

        /// <summary>
        /// Returns the first direct child whose FieldCode matches exactly, or null. Nested
        /// FieldSets are not searched.
        /// </summary>
        public DataField GetFieldByCode(string fieldCode)
        {
            DataField result = null;
            if (Fields != null)
                foreach (DataField f in Fields)
                    if (f.FieldCode == fieldCode)
                    {
                        result = f;
                        break;
                    }

            return result;
        }

        /// <summary>
        /// After the base check, obj must be a FieldSet with the same number of children. Each
        /// child is then paired by FieldCode, or by FieldTitle when the code is empty, so child
        /// order does not matter. Each pair is compared with the child's own virtual Compare, which
        /// makes nested tables and sets compare deeply.
        /// </summary>
        public override bool Compare(DataField obj)
        {
            bool result = base.Compare(obj);

            if (result)
                if (obj is FieldSet)
                {
                    if ((Fields == null && (obj as FieldSet).Fields == null) ||
                        (Fields != null && (obj as FieldSet).Fields != null &&
                         Fields.Count == (obj as FieldSet).Fields.Count))
                    {
                        if (Fields != null)
                            foreach (DataField field in Fields)
                            {
                                DataField f = null;
                                // A child with both code and title empty finds no partner, and
                                // Compare with null is false, so such a set never compares equal.
                                // When the other side has duplicate codes, only the first match is
                                // used.
                                if (field.FieldCode != "")
                                    f = (obj as FieldSet).Fields.Where(x => x.FieldCode == field.FieldCode).FirstOrDefault();
                                else if (field.FieldTitle != "")
                                    f = (obj as FieldSet).Fields.Where(x => x.FieldTitle == field.FieldTitle).FirstOrDefault();

                                if (!field.Compare(f))
                                {
                                    result = false;
                                    break;
                                }
                            }
                    }
                    else
                        result = false;
                }
                else
                {
                    result = false;
                }

            return result;
        }
    }

    /// <summary>
    /// Wraps a list of DataResult entries with the check date and the Autor text. CheckDate starts
    /// at a fixed early date rather than DateTime.MinValue.
    /// </summary>
    public class SimpleCheckResult
    {
        public DateTime CheckDate { get; set; } = new DateTime(1900,1,1);
        public string Autor { get; set; } = "";
        public List<DataResult> Results { get; set; } = new List<DataResult>();
    }

    /// <summary>
    /// One result entry. FunctionName, CheckKey, PackId and ResultCode label it, ResultState and
    /// ShortResultText summarize it, and Fields carries the data as a list of root fields.
    /// </summary>
    public class DataResult
    {
        public DataResultState ResultState;
        public string FunctionName = "";
        public Guid CheckKey = Guid.Empty;
        public Guid PackId = Guid.Empty;
        public string ResultCode = "";
        public string ShortResultText = "";
        public List<DataField> Fields = new List<DataField>();

        public DataResult()
        {

        }

        /// <summary>
        /// Returns the value of the first field with this code. Both a missing field and a null
        /// value give an empty string, so callers need no null checks.
        /// </summary>
        public string GetFieldValue(string fieldCode)
        {
            DataField f = GetField(fieldCode);

            return f == null ? "" : (f.FieldValue ?? "");
        }

        public DataField GetField(string fieldCode)
        {
            DataField result = null;
            if (Fields != null)
                foreach (DataField f in Fields)
                    if (f.FieldCode == fieldCode)
                    {
                        result = f;
                        break;
                    }

            return result;
        }

        /// <summary>
        /// Compares only ResultState, ShortResultText and Fields; FunctionName, CheckKey, PackId
        /// and ResultCode are ignored, so the same data from two different checks compares equal.
        /// Fields are paired by code or title exactly as in FieldSet.Compare.
        /// </summary>
        public bool Compare(DataResult obj)
        {
            bool result = false;

            if (obj != null)
                if (ResultState == obj.ResultState && ShortResultText == obj.ShortResultText)
                {
                    result = true;

                    // Equal counts are required before pairing. The pairing itself runs one way,
                    // looking up each of this object's fields in obj.
                    if ((Fields == null && obj.Fields == null)
                        || (Fields != null && obj.Fields != null && Fields.Count == obj.Fields.Count))
                    {
                        if (Fields != null)
                            foreach (DataField field in Fields)
                            {
                                DataField f = null;
                                if (field.FieldCode != "")
                                    f = obj.Fields.Where(x => field.FieldCode == x.FieldCode).FirstOrDefault();
                                else if (field.FieldTitle != "")
                                    f = obj.Fields.Where(x => field.FieldTitle == x.FieldTitle).FirstOrDefault();

                                if (!field.Compare(f))
                                {
                                    result = false;

                                    break;
                                }
                            }
                    }
                    else
                        result = false;
                }

            return result;
        }
    }

    /// <summary>
    /// A plain record with lower-case public fields. creationTime starts at a fixed early default,
    /// and checkType starts as CheckTypes.Undefined.
    /// </summary>
    public class CertInfo
    {
        public Guid id = Guid.Empty;
        public string number = "";
        public string url = "";
        public DateTime creationTime = new DateTime(1900,1,1);
        public DataResultState summaryState;
        public string value1 = "";
        public string value2 = "";
        public string certpage = "";
        public string reportpage = "";
        public CheckTypes checkType = CheckTypes.Undefined;
    }

    /// <summary>
    /// All three DateTime fields share the same fixed early default.
    /// </summary>
    public class PackInfo
    {
        /// <summary>
        /// Состояние запроса
        /// </summary>
        public PackState packState;

        /// <summary>
        /// Состояние ответа на запрос
        /// </summary>
        public ResponseState responseState; 

        /// <summary>
        /// Выделенный PackId
        /// </summary>
        public Guid packId = Guid.Empty;

        /// <summary>
        /// Таймаут ответа
        /// </summary>
        public DateTime responseTime = new DateTime(1900, 1, 1);

        /// <summary>
        /// Время выбора пакета
        /// </summary>
        public DateTime selectedTime = new DateTime(1900, 1, 1);

        /// <summary>
        /// Следующая попытка отдать запрос, при ошибке
        /// </summary>
        public DateTime nextRetryTime = new DateTime(1900, 1, 1);

        /// <summary>
        /// Free-form error text for the pack, empty by default.
        /// </summary>
        public string error = "";
    }

    public class Formats
    {
        /// <summary>
        /// Creates a new settings object on every call, so a caller can change it without affecting
        /// others. Dates use a day-first pattern with 24-hour time under the invariant culture.
        /// TypeNameHandling.Objects writes a $type entry for each object, which lets a
        /// List&lt;DataField&gt; deserialize back into TableField and FieldSet instances, so both
        /// sides of a round trip need these settings.
        /// </summary>
        public static Newtonsoft.Json.JsonSerializerSettings GetJSONSettings()
        {
            Newtonsoft.Json.JsonSerializerSettings json = new Newtonsoft.Json.JsonSerializerSettings()
            {
                Culture = System.Globalization.CultureInfo.InvariantCulture,
                DateFormatString = "dd.MM.yyyy HH:mm:ss",
                TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Objects
            };

            return json;
        }
    }
}
