/*
 * Returns a new OSUpdateDetails, so backend selection runs on each call.
 */
namespace RENSAREN.Platform.Operations.Update
{
    public static class OSUpdateDetailsSource
    {
        public static OSUpdateDetails GetOSUpdateDetails()
        {
            return new OSUpdateDetails();
        }
    }
}
