/*
 * Adds no members to BCClient; all of its behaviour comes from that base.
 */
namespace EZCommon
{
    public class CClient : BCClient
    {
    }
}
