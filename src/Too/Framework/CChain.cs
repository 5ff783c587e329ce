// The framework's chain of CChainElement: a new element goes first, so m_First is the newest one and
// the last element (m_Next after m_Next) is the oldest; m_Prev walks back towards the newest.
internal class CChain
{
    internal CChainElement  m_First;
    internal int            m_Count;

    internal int Count { get { return m_Count; } }

    // ---------------------------------------------------------------------------------------------
    internal void AddFirst(CChainElement Element)
    {
        Element.m_Prev = null;
        Element.m_Next = m_First;
        if (m_First != null) m_First.m_Prev = Element;
        m_First = Element;
        m_Count++;
    }

    internal CChainElement GetLast()
    {
        CChainElement e = m_First;
        while (e != null && e.m_Next != null) e = e.m_Next;
        return e;
    }
}
