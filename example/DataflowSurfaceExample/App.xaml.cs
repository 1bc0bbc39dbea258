namespace DataflowSurfaceExample
{
    public partial class App
    {
    }
}
