/*
 * Abstract base that keeps the phone given at construction for subclasses to use.
 */
namespace AsteriskCallManagerPluginAPI
{
    public abstract class PhoneFeatureProvider
    {
        protected Phone Phone;

        protected PhoneFeatureProvider(Phone phone)
        {
            this.Phone = phone;
        }
    }
}
