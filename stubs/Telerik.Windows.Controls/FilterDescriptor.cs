// Stand-in for Telerik's FilterDescriptor and FilterOperator (Telerik UI for WPF is not served here):
// compares one property of an item with a value, case-insensitively unless IsCaseSensitive is set.
using System;

namespace Telerik.Windows.Data
{
    public enum FilterOperator
    {
        Contains
    }

    public class FilterDescriptor
    {
        public FilterDescriptor(string member, FilterOperator filterOperator, object value)
        {
            Member = member;
            Operator = filterOperator;
            Value = value;
        }

        public string Member { get; set; }

        public FilterOperator Operator { get; set; }

        public object Value { get; set; }

        public bool IsCaseSensitive { get; set; }

        /// <summary>True when the item's Member passes the operator; a descriptor without a value passes everything.</summary>
        public bool Matches(object item)
        {
            if (Value == null)
            {
                return true;
            }
            object memberValue = item?.GetType().GetProperty(Member)?.GetValue(item);
            var comparison = IsCaseSensitive ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase;
            return memberValue != null && memberValue.ToString().IndexOf(Value.ToString(), comparison) >= 0;
        }
    }
}
