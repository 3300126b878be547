/*
 * A single-method interface through which callers report a progress value.
 */
namespace shared_base
{

    public interface ProgressReceiver
    {

        void setProgress(int progress);

    }
}
