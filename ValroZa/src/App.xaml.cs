namespace ValroZa
{
    public partial class App
    {
    }
}
