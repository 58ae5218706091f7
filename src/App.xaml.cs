namespace ConfigureMosaic
{
    using System.Windows;

    public partial class App : Application
    {
    }
}
