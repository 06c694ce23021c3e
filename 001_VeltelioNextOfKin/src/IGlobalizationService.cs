/*
 * Contract for reading and changing the culture the app currently uses.
 */
using System.Globalization;

namespace Veltelio.NextOfKin
{
    /// <summary>
    /// Interface for Globalization.
    /// </summary>
    public interface IGlobalizationService
    {
        CultureInfo GetCurrentCulture();

        void SetCurrentCulture(CultureInfo culture);
    }
}
