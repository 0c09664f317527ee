// Stand-in for Telerik's FilterDescriptor and FilterOperator (Telerik UI for WPF is not served here):
// whether one property of an item contains a value, ignoring case.
using System;

namespace Telerik.Windows.Data
{
    public enum FilterOperator
    {
        Contains
    }

    public class FilterDescriptor
    {
        /// <summary>Contains is the only operator there is.</summary>
        public FilterDescriptor(string member, FilterOperator filterOperator, object value)
        {
            Member = member;
            Value = value;
        }

        public string Member { get; }

        public object Value { get; }

        /// <summary>True when the item's Member passes the operator; a descriptor without a value passes everything.</summary>
        public bool Matches(object item)
        {
            if (Value == null)
            {
                return true;
            }
            object memberValue = item?.GetType().GetProperty(Member)?.GetValue(item);
            return memberValue != null && memberValue.ToString().IndexOf(Value.ToString(), StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
    }
}
