namespace Peldenor.Resources
{
    /// <summary>
    /// The texts of PeldenorString.resx (embedded as Peldenor.Resources.PeldenorString), read through LocalizationStrings.
    /// </summary>
    public class PeldenorString
    {
        public string MsgDuplicateCOMAdded
        {
            get { return LocalizationStrings.GetStrings("MsgDuplicateCOMAdded"); }
        }
    }
}
