using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorteFen.Resources
{
    /// <summary>XAML markup extension <c>{res:Strings key}</c>: the text of <see cref="Strings"/> with that name.</summary>
    [ContentProperty(nameof(Key))]
    public class StringsExtension : IMarkupExtension<string>
    {
        public string Key { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
            => typeof(Strings).GetProperty(Key ?? "", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as string ?? Key;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
