/*
 * Declares a delegate type with no parameters and no return value, so handlers receive no data
 * about the change.
 */
namespace GALMEZA.Vision.Interfaces
{
    public delegate void ItemUpdatedEvent();
}
