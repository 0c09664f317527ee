// Stand-in for Telerik's RadDataFilter (Telerik UI for WPF is not served here): FilteredSource holds the items of
// Source that match every descriptor in FilterDescriptors.
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    public class RadDataFilter : Control
    {
        public IEnumerable Source { get; set; }

        public Collection<FilterDescriptor> FilterDescriptors { get; } = new Collection<FilterDescriptor>();

        /// <summary>The items of Source that pass all filter descriptors, in their original order.</summary>
        public IEnumerable FilteredSource =>
            Source?.Cast<object>().Where(item => FilterDescriptors.All(d => d.Matches(item))) ?? Enumerable.Empty<object>();
    }
}
