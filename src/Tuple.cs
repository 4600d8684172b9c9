/// <summary>
/// Holds a fixed pair of values. Because the constructor is internal, other assemblies create pairs
/// through Tuple.New, which infers both types.
/// </summary>
public class Tuple<T1, T2>
{
  internal Tuple(T1 first, T2 second)
  {
    this.First = first;
    this.Second = second;
  }
  public T1 First { get; private set; }
  public T2 Second { get; private set; }
}
public static class Tuple
{
  public static Tuple<T1, T2> New<T1, T2>(T1 first, T2 second)
  {
    return new Tuple<T1, T2>(first, second);
  }
}
