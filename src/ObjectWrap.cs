/// <summary>
/// Mutable holder for one value of T, shared by reference.
/// </summary>
public class ObjectWrap<T>
{
    public T Reference;
}
