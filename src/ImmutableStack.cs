/*
 * A persistent linked stack node holding a Head value and the Tail stack beneath it, both set only
 * in the constructor.
 */
namespace Quaronix.Flex
{
    public class ImmutableStack<T>
    {
        public ImmutableStack<T> Tail { get; private set; }
        public T Head { get; private set; }
        public ImmutableStack(T head, ImmutableStack<T> tail)
        {
            this.Head = head;
            this.Tail = tail;
        }
    }
}
