/*
 * Collects the property paths of the data bindings set directly on a WPF element.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace QuadaRo.CustomTradeBar.Applications.Properties
{
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Lists the paths of the element's data bindings.
        /// </summary>
        public static IEnumerable<string> EnumerateBindingPaths(this DependencyObject obj)
        {
            List<string> paths = new List<string>();

            // Only locally set values are walked, so bindings applied through styles or templates
            // are not listed.
            for (LocalValueEnumerator localValueEnumerator = obj.GetLocalValueEnumerator(); localValueEnumerator.MoveNext();)
            {
                // GetBinding yields null for values that are not a Binding, and a binding may lack
                // a path; both are skipped.
                Binding binding = BindingOperations.GetBinding(obj, localValueEnumerator.Current.Property);
                if (binding != null && binding.Path != null)
                    paths.Add(binding.Path.Path);
            }

            return paths;
        }
    }
}
