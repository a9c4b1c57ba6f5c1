/*
 * Declares an empty public class named Process in NortaRia, with no members.
 */
namespace NortaRia
{
    public class Process
    {
    }
}
