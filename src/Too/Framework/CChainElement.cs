// The framework's chained element: a link to the next and the previous element (the tour's banks,
// where a category keeps its tournaments after it; the mod paths).
internal class CChainElement
{
    internal CChainElement m_Next;
    internal CChainElement m_Prev;

    // Puts this element right after Previous.
    internal void AddAfter(CChainElement Previous)
    {
        m_Next = Previous.m_Next;
        m_Prev = Previous;
        if (m_Next != null) m_Next.m_Prev = this;
        Previous.m_Next = this;
    }
}
