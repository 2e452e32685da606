namespace IBSS.Libraries.Common.Generic
{
    /// <summary>
    /// A value and the name it is shown with.
    /// </summary>
    public class ValueNamePair<TValue, TName>
    {
        public ValueNamePair(TValue value, TName name)
        {
            Value = value;
            Name = name;
        }

        public TValue Value { get; set; }

        public TName Name { get; set; }
    }
}
