// Stands in for Prime31's HTTPVerb: the method of a Facebook graph request.
public enum HTTPVerb
{
    GET
}
