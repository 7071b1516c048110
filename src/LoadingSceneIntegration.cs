/*
 * Declares an empty class that has no members or behavior.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingSceneIntegration
{
}
