// Stand-in for Android.Runtime.ResourceIdManager: the generated Resource classes call it; there are no resource ids to update here.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}
