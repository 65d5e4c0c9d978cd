/*
 * Two object kinds, base class and subclass, in the JSON examples namespace.
 */
namespace RenleRa.Json.Examples
{
    public enum JNObjectType
    {
        BaseClass,
        SubClass
    }
}
