namespace JALRATO.Helper
{
    /// <summary>Data type of a property shown in a grid or form ([CellInfo]).</summary>
    public enum CellDataType
    {
        Undefined = 0,
        Text = 1,
        TEXT = 2,
        String = 3,
        Object = 4,
        Amount = 5
    }

    /// <summary>Editor control of a property ([CellInfo]).</summary>
    public enum CtrlType
    {
        Undefined = 0,
        Default = 1,
        None = 2,
        Lookup = 3,
        CheckBox = 4,
        DropDown = 5,
        FormulaEditor = 6,
        MEMO = 7,
        Memo = 8,
        MemoEdit = 9,
        MemoExEdit = 10,
        MultiLineText = 11,
        MultiLines = 12,
        multiLine = 13,
        NotesBox = 14,
        OBJREF = 15,
        RangeList = 16,
        RichTxt = 17,
        Search = 18,
        Switch = 19,
        TextArea = 20,
        TextBox = 21,
        Web = 22
    }
}
