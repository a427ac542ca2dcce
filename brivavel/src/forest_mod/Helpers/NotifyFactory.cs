/*
 * Provides one shared NotifyController, created on the first access to Instance and returned on
 * every later access.
 */
using forest_mod.Services;

namespace forest_mod.Helpers
{
    public static class NotifyFactory
    {
        private static NotifyController instance;

        public static NotifyController Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new NotifyController();
                }

                return instance;
            }
        }
    }
}
