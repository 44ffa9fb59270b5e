/*
 * A description attribute whose constructor stores a key as the base description. Reading
 * Description passes that key and the stored default to Localization.GetString each time.
 */
namespace Selnotia.MsiAppInstaller
{
    using Ac.Mui;
    using System.ComponentModel;

    public class LocalizedAttribute : DescriptionAttribute
    {
        private string _defaultValue;

        public LocalizedAttribute(string displayNameKey, string defaultValue)
            : base(displayNameKey)
        {
            this._defaultValue = defaultValue;
        }

        public override string Description
        {
            get
            {
                return Localization.GetString(this.DescriptionValue, this._defaultValue);
            }
        }
    }
}
