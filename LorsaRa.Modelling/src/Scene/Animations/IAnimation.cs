/*
 * Contracts for animations advanced by Step with a time delta; object animations expose and
 * compare their animated target.
 */
namespace LorsaRa.Modelling.Scene.Animations
{
    public interface IAnimation
    {
        bool IsDone { get; }

        void Step(double timeDelta);
    }

    public interface IObjectAnimation: IAnimation
    {
        object AnimatedObject { get; }

        bool IsAnimatingTheSameObject(IObjectAnimation other);
    }
}
