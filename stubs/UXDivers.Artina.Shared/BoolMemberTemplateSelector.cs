// Stands in for the Grial UI kit's BoolMemberTemplateSelector: picks TrueDataTemplate or
// FalseDataTemplate by the bool property named MemberName of the item.
using Xamarin.Forms;

namespace UXDivers.Artina.Shared
{
    public class BoolMemberTemplateSelector : DataTemplateSelector
    {
        public string MemberName { get; set; }

        public DataTemplate TrueDataTemplate { get; set; }

        public DataTemplate FalseDataTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return (bool)item.GetType().GetProperty(MemberName).GetValue(item) ? TrueDataTemplate : FalseDataTemplate;
        }
    }
}
