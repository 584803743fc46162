namespace bravelia.TraceListener
{
}
