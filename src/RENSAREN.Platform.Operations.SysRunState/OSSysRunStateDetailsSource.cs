/*
 * Returns a new SysRunStateDetails on each call, so platform selection repeats each time.
 */
namespace RENSAREN.Platform.Operations.SysRunState
{
    public static class OSSysRunStateDetailsSource
    {
        public static SysRunStateDetails GetCurrentSysRunStateDetails()
        {
            return new SysRunStateDetails();
        }
    }
}
