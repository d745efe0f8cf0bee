using System.Configuration;

namespace GameItemTracker.Properties
{
    /// <summary>
    /// User settings, kept per user by Save().
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool BWIsPositionSaved { get => (bool)this[nameof(BWIsPositionSaved)]; set => this[nameof(BWIsPositionSaved)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double BWTop { get => (double)this[nameof(BWTop)]; set => this[nameof(BWTop)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double BWLeft { get => (double)this[nameof(BWLeft)]; set => this[nameof(BWLeft)] = value; }

        [UserScopedSetting, DefaultSettingValue("300")]
        public double BWHeight { get => (double)this[nameof(BWHeight)]; set => this[nameof(BWHeight)] = value; }

        [UserScopedSetting, DefaultSettingValue("600")]
        public double BWWidth { get => (double)this[nameof(BWWidth)]; set => this[nameof(BWWidth)] = value; }

        [UserScopedSetting, DefaultSettingValue("en-US")]
        public string AppLanguage { get => (string)this[nameof(AppLanguage)]; set => this[nameof(AppLanguage)] = value; }

        /// <summary>
        /// The REST server and SignalR hub; the web socket address is made from it too.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("http://localhost:5000")]
        public string ServerAddress { get => (string)this[nameof(ServerAddress)]; set => this[nameof(ServerAddress)] = value; }
    }
}
