/*
 * Selects whether an entity's AI is led by the server or by the client.
 */
namespace game.ai.client
{
    public enum AILeading
    {
        ByServer,
        ByClient,
    }
}
