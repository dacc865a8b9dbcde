// The development-tools namespace that MenuMode_Options and MenuMode_Options_GameSettings import; nothing in it is used by the scripts.
namespace Development
{
}
