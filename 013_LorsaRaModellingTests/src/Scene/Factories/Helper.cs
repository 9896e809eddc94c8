namespace LorsaRa.Modelling.Tests.Scene.Factories
{
    public static class Helper
    {
    }
}
