using System;
using System.Globalization;
using Android.App;
using Android.OS;
using Android.Icu.Text;
using Veltelio.NextOfKin.Droid;
using Xamarin.Forms;

[assembly: Dependency(typeof(GlobalizationService))]
namespace Veltelio.NextOfKin.Droid
{
    /// <summary>
    /// Android implementation of the app's culture service, registered with Xamarin.Forms through
    /// the Dependency attribute so shared code can resolve it.
    /// </summary>
    public class GlobalizationService : IGlobalizationService
    {
        /// <summary>
        /// Locale restored when SetCurrentCulture is given null; it stays null until something
        /// inside the assembly assigns it.
        /// </summary>
        public static Java.Util.Locale DefaultLocale { get; internal set; }

        public CultureInfo GetCurrentCulture()
        {
            // Java writes locales as "nb_NO" while .NET expects "nb-NO", so the separator is
            // swapped before lookup.
            var cultureId = Java.Util.Locale.Default.ToString().Replace("_", "-");
            try
            {
                return new CultureInfo(cultureId);
            }
            catch (CultureNotFoundException)
            {
                //try platform culture language code
                try
                {
                    // Second attempt uses only the language part, e.g. "nb" from "nb-NO", when the
                    // full region culture is unknown to .NET.
                    var platformCulture = new PlatformCulture(cultureId);
                    return new CultureInfo(platformCulture.LanguageCode);
                }
                catch (CultureNotFoundException)
                {
                    //in case platform culture is not supported, fall back to English
                    return new CultureInfo("en");
                }
            }
        }

        public void SetCurrentCulture(CultureInfo culture)
        {
            //prevent platform culture getting out of sync with app culture
            var locale = culture == null ? DefaultLocale : new Java.Util.Locale(culture.Name.Replace("-", "_"));
            // Changing the Java default keeps platform formatting in step with the app culture;
            // resources are updated separately below.
            Java.Util.Locale.Default = locale;
            var context = Android.App.Application.Context;
            var resources = context.Resources;
            var configuration = resources.Configuration;
            configuration.SetLocale(locale);
            // From API 25 the configuration goes through a configuration context, whose resources'
            // configuration is then applied to the app's resources; older versions apply it directly.
            if ((int)Build.VERSION.SdkInt >= 25)
            {
                resources.UpdateConfiguration(context.CreateConfigurationContext(configuration).Resources.Configuration, resources.DisplayMetrics);
            }
            else
            {
                resources.UpdateConfiguration(configuration, resources.DisplayMetrics);
            }
        }
    }
}
