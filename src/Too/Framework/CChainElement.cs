// An element of a singly linked chain (the tour's banks, the mod paths).
internal class CChainElement
{
    internal CChainElement m_Next;

    // Puts this element right after Previous.
    internal void AddAfter(CChainElement Previous)
    {
        m_Next = Previous.m_Next;
        Previous.m_Next = this;
    }
}
