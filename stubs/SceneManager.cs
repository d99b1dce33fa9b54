// Stand-in for Unity's scene loading.
namespace UnityEngine.SceneManagement;

public static class SceneManager
{
    // Takes effect at the start of the next frame, as in Unity.
    public static void LoadScene(int sceneBuildIndex) => StandIn.Engine.next = sceneBuildIndex;
}
