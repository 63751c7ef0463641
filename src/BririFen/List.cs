/*
 * Builds a singly linked list of int nodes. CreatListHead and CreatListTail add a node and make it
 * the first node when L is null, and GetElem finds a node by its position.
 */
namespace BririFen
{
    public class ListHead
    {
        public int Value = 0;
        public ListHead Previous;
        public ListHead Next;

        public static ListHead CreatListHead(ref ListHead L, int e)
        {
            ListHead node = new ListHead();    //头一个节点  
            node.Value = e;
            node.Next = null;
            if (L == null)
            {
                L = node;
                L.Next = null;
            }
            else
            {
                // The new node goes right after L, not before it, so L stays first: adding 1, then
                // 2, then 3 gives 1, 3, 2.
                node.Next = L.Next;
                L.Next = node;
            }

            return L;
        }

        public static ListHead CreatListTail(ref ListHead L, int e)
        {

            ListHead node = new ListHead();    //头一个节点  
            node.Value = e;
            node.Next = null;
            if (L == null)
            {
                L = node;
                L.Next = null;
            }
            else
            {
                ListHead p = L;
                while (p.Next != null)
                {
                    p = p.Next;
                }
                p.Next = node;
            }

            return L;
        }

        public static ListHead GetElem(ListHead L, int i)
        {
            int j = 1;
            ListHead  p=L.Next;  //定义指针p并指向单链表中的第一个节点  
            ListHead s = null;

            // Position 0 is L itself and 1 is L.Next; a negative i returns null, as does an i past
            // the end of the list.
            if (i == 0)
            {
                return L;
            }
            if (i < 1)
                return s;


            while (p != null && j < i)
            {
                p = p.Next;
                ++j;
            }

            return p;
        }
    }
}
