/*
 * Base type for a job whose Work method subclasses supply.
 */
namespace Creed_Arena
{
  public abstract class ThreadWork
  {
    public abstract void Work();
  }

}
