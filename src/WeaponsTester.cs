/*
 * Pressing Space reloads the active scene; BoostWeapon sets Boosted on the model of each
 * WeaponCtrl found in the scene.
 */
using UnityEngine;

using TheNeighbourhood.GameLogic;

public class WeaponsTester : MonoBehaviour
{
	private void Update()
	{
		if( Input.GetKeyDown( KeyCode.Space ) )
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene( UnityEngine.SceneManagement.SceneManager.GetActiveScene().name );
        }
	}

	public void BoostWeapon()
	{
		WeaponCtrl[] weapons = FindObjectsOfType<WeaponCtrl>();
		foreach( WeaponCtrl weapon in weapons )
		{
			weapon.Model.Boosted = true;
		}
	}
}
