// Stand-in for internal types of the devDept library that part 001's helper files name as field and
// parameter types (ReferencePair, DetailedException) without using any of their members.
internal class PrimaryTarget
{
}

internal class SecondaryTarget
{
}

internal class ErrorDetails
{
}
