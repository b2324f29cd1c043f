using System.Globalization;
using System.Runtime.CompilerServices;

namespace LordeVio.Tests
{
    internal static class TestCulture
    {
        /// <summary>
        /// LocalizationService picks its language once, from the UI culture, when it is first
        /// used; switching it later needs WPF's dispatcher. The tests run it in English.
        /// </summary>
        [ModuleInitializer]
        internal static void UseEnglish()
        {
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo("en-US");
            CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
        }
    }
}
