namespace Zalvavia.CoreServices.API.Client.v8
{
    public class UserUiSettingsDto
    {
        public string RegionalFormat { get; set; }
        public string ThemeName { get; set; }
        public string UiLanguage { get; set; }
    }
}
