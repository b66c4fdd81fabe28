// Stand-in for MEC.Timing (More Effective Coroutines): the scripts only name it in `using Coroutine = MEC.Timing;`.
namespace MEC
{
    public class Timing
    {
    }
}
