namespace Creed_Arena.Levels
{
}
