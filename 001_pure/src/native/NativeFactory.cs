/*
 * Supplies the native interface: the result of customeFactory when that delegate is set, otherwise
 * a new NativeImpl_Editor on every call.
 */
namespace pure.native
{
    public static class NativeFactory
    {
        public delegate INativeInterface NativeFactoryCallback();

        public static NativeFactoryCallback customeFactory;

        public static INativeInterface GetInterface()
        {
            if (customeFactory != null)
            {
                return customeFactory();
            }

            return new NativeImpl_Editor();
        }
    }
}
