// The namespace that this MenuMode_MainMenu piece imports; nothing in it is used by the scripts.
namespace PS
{
}
