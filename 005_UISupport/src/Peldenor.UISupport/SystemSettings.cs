/*
 * Gives one shared settings object, created on first use of Instance, whose constructor fills
 * Display with default values.
 */
namespace Peldenor.UISupport
{
    public class SystemSettings
    {
        private static SystemSettings _globleSettings;
        public static SystemSettings Instance
        {
            get
            {
                if (_globleSettings == null)
                {
                    _globleSettings = new SystemSettings();
                }
                return _globleSettings;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain the object.
        /// </summary>
        private SystemSettings()
        {
            this.Display = new DisplaySettings();
        }

        public DisplaySettings Display { get; set; }
    }
}
