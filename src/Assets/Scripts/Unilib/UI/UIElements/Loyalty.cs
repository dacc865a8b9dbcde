// The loyalty-programme namespace that UITextBlock imports; nothing in it is used by the scripts.
namespace Loyalty
{
}
