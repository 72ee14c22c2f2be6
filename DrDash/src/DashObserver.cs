/*
 * Receives the model's sounds; update takes the controller's debug flag.
 */
namespace DrDash
{
    abstract class DashObserver
    {
        public abstract void update(bool debug);

        public abstract void playSound(Sound sound);
    }
}
