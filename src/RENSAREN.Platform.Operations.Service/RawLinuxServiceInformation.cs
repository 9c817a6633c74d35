/*
 * Holds one systemd unit's name, load, active and sub state and description as plain text, each
 * defaulting to an empty string.
 */
namespace RENSAREN.Platform.Operations.Service
{
    internal class RawLinuxServiceInformation
    {
        #region Properties
        public string Name { get; set; } = string.Empty;
        public string LoadState { get; set; } = string.Empty;
        public string ActiveState { get; set; } = string.Empty;
        public string SubState { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        #endregion
    }
}
