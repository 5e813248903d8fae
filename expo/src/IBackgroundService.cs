namespace expo
{
  /// <summary>
  /// Runs recurring background work at the given interval.
  /// </summary>
  public interface IBackgroundService
  {
    // Define methods in here that the implementation methods will need to fullfil
    void Start(int repeatInterval);
  }
}
