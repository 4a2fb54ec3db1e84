/*
 * Untyped and typed factory contracts, where the generic Create hides the object-returning one.
 */
namespace XmlSerializerPlus.Core
{
    public interface IInstanceCreator
    {
        object Create();
    }
    public interface IInstanceCreator<InstanceType> : IInstanceCreator
    {
        new InstanceType Create();
    }
}
