namespace Creed_Arena.Actors
{
}
