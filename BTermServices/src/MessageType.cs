/*
 * Severity or category of a message queued for the client.
 */
namespace BTermServices
{
    public enum MessageType { Info, Warning, Error, Log };
}
