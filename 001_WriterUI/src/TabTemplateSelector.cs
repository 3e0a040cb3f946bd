/*
 * Picks the view for a TabInfo in Avalonia data templating. Planned-text tabs get
 * PlannedTextTemplate and all other tabs get RichTextTemplate, and the IsPlannedText flag is read
 * again each time a control is built.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using System.Runtime.CompilerServices;

namespace Writer.UI
{
    public class TabTemplateSelector : IDataTemplate, ITemplate<object, Control>
    {
        private IDataTemplate plannedTextTemplate;
        private IDataTemplate richTextTemplate;

        /// <summary>
        /// The Content attribute lets a template written as the element's content in XAML land in
        /// this property.
        /// </summary>
        [Avalonia.Metadata.Content]
        public IDataTemplate PlannedTextTemplate
        {
            get => plannedTextTemplate;
            set => plannedTextTemplate = value;
        }

        public IDataTemplate RichTextTemplate
        {
            get => richTextTemplate;
            set => richTextTemplate = value;
        }

        public Control Build(object param)
        {
            Control ctrl = null;
            if (param is TabInfo tab)
            {
                if (tab.IsPlannedText && PlannedTextTemplate != null)
                {
                    ctrl = PlannedTextTemplate?.Build(param);
                }
                else if (!tab.IsPlannedText && RichTextTemplate != null)
                {
                    ctrl = RichTextTemplate?.Build(param);
                }
            }
            // An argument that is not a TabInfo, or a missing template for the tab's mode, yields
            // an empty Panel rather than null.
            return ctrl ?? new Panel();
        }

        public bool Match(object data)
        {
            return data is TabInfo;
        }
    }
}
