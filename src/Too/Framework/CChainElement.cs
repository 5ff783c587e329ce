// The framework's chained element: a link in a CChain (or in a chain its owner keeps, as a category
// keeps its tournaments), to the next and the previous element.
internal class CChainElement
{
    internal CChainElement  m_Next;
    internal CChainElement  m_Prev;
}
