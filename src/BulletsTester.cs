/*
 * Sets up every bullet found in the scene at start and registers each with the game manager, so
 * bullets can be tried without a match; pressing Space reloads the active scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using SOLLETRO;

using TheNeighbourhood.GameLogic;

public class BulletsTester: MonoBehaviour
{
    #region Life Cycle

    private void Start()
    {
        BulletCtrl[] bullets = FindObjectsOfType<BulletCtrl>();

        foreach (BulletCtrl bullet in bullets)
        {
            bullet.VSetupBullet();
            GameManager.instance.RegisterBehaviour(bullet.gameObject);
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
    }

    #endregion
}
