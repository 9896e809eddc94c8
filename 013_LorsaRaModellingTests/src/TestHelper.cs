namespace LorsaRa.Modelling.Tests
{
    public static class TestHelper
    {
    }
}
