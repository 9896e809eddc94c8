/*
 * Factory that produces a counter: each call adds Step to Previous, stores the sum and returns it.
 * The defaults give 1, 2, 3, and Previous 10 with Step 5 gives 15, then 20.
 */
namespace LorsaRa.Common.Factories
{
    public class IntFactory : Factory<int>
    {
        int _previous = 0;
        int _step = 1;

        public IntFactory(string name = "int", string description = null) : base(name, description)
        { }

        public int Previous
        {
            get { return _previous; }
            set { _previous = value; }
        }

        public int Step
        {
            get { return _step; }
            set { _step = value; }
        }

        public override int CreateObject()
        {
            return Previous = Previous + Step;
        }
    }
}
