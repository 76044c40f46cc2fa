// Stand-in for Xamarin.Forms: templates. DataTemplate.CreateContent() builds a new element tree each time, from a
// type or a function (XAML gives the function); a selector picks the template for each item.
using System;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public class ElementTemplate : IDataTemplate
    {
        Func<object> loadTemplate;

        protected ElementTemplate() { }
        protected ElementTemplate(Type type) : this(() => Activator.CreateInstance(type)) { }
        protected ElementTemplate(Func<object> loadTemplate) => this.loadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate));

        public object CreateContent()
        {
            if (loadTemplate == null) throw new InvalidOperationException("LoadTemplate should not be null");
            return loadTemplate();
        }

        // Generated code gives a template its function after making it.
        Func<object> IDataTemplate.LoadTemplate
        {
            get => loadTemplate;
            set => loadTemplate = value;
        }
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Type type) : base(type) { }
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var template = OnSelectTemplate(item, container);
            return template is DataTemplateSelector ? throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector") : template;
        }

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public class ControlTemplate : ElementTemplate
    {
        public ControlTemplate() { }
        public ControlTemplate(Type type) : base(type) { }
        public ControlTemplate(Func<object> createTemplate) : base(createTemplate) { }
    }

    public static class DataTemplateExtensions
    {
        // The template for an item: a selector chooses, a plain template is itself.
        public static DataTemplate SelectDataTemplate(this DataTemplate self, object item, BindableObject container)
            => self is DataTemplateSelector selector ? selector.SelectTemplate(item, container) : self;

        // Builds the item's view with the item as its BindingContext (a ViewCell gives its View).
        public static object CreateContent(this DataTemplate self, object item, BindableObject container)
        {
            var content = self.SelectDataTemplate(item, container)?.CreateContent();
            if (content is BindableObject bindable) bindable.BindingContext = item;
            return content;
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public interface IDataTemplate
    {
        Func<object> LoadTemplate { get; set; }
    }
}
