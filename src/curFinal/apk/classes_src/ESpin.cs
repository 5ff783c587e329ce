/// <summary>
/// Explicit spin values forming base and max pairs: topspin 10 and 90, backspin 20 and 50.
/// </summary>
internal enum ESpin
{
    es_TopSpinBase = 10,
    es_TopSpinMax = 90,
    es_BackSpinBase = 20,
    es_BackSpinMax = 50
}
