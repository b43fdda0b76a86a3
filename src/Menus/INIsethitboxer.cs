namespace Creed_Arena.Menus
{
}
