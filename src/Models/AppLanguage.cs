namespace GameItemTracker.Models;

public class AppLanguage
{
    public string Title { get; set; }
    public string CultureName { get; set; }
}
