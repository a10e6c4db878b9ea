namespace CyviNor.Client.Utils.Modal
{
    public enum ModalResultCode
    {
        /// <summary>
        /// OK is 0, so an uninitialized result reads as OK, not UNKNOWN.
        /// </summary>
        OK,
        CANCEL,
        CUSTOM_0,
        CUSTOM_1,
        CUSTOM_2,
        UNKNOWN
    }
}
