/*
 * Sets up every structure material in the scene and keeps one test character at a time at the
 * spawn point, starting with the _kingBab prefab. Each public Generate method spawns a different
 * character prefab through CreateCharacter. That method first kills the previous character, then
 * attaches a CharacterTester so the new one can be played by keyboard and mouse, and registers it
 * with the game manager.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using SOLLETRO;

using TheNeighbourhood.GameLogic;

public class MaterialsTester : MonoBehaviour
{
    public Transform _characterSpawnPoint;
    public GameObject _regularBab;
    public GameObject _baobab;
    public GameObject _baba;
    public GameObject _baby;
    public GameObject _mumBab;
    public GameObject _kingBab;
    public GameObject _lilBab;
    public GameObject _grandBab;
    public GameObject _suicideBab;
    public GameObject _twinBab;

    private CharacterCtrl _ctrl;

    #region Life Cycle

    private void Start()
    {
        StructureMaterialCtrl[] materials = FindObjectsOfType<StructureMaterialCtrl>();

        foreach (StructureMaterialCtrl material in materials)
        {
            material.Setup();
        }

        CreateCharacter(_kingBab);
    }
	
    public void GenerateRegular()
    {
        CreateCharacter(_regularBab);
    }

    public void GenerateBaobab()
    {
        CreateCharacter(_baobab);
    }

    public void GenerateBaba()
    {
        CreateCharacter(_baba);
    }

    public void GenerateBaby()
    {
        CreateCharacter(_baby);
    }

    public void GenerateMumBab()
    {
        CreateCharacter(_mumBab);
    }

    public void GenerateKingBab()
    {
        CreateCharacter(_kingBab);
    }

    public void GenerateLilBab()
    {
        CreateCharacter(_lilBab);
    }

    public void GenerateGrandBab()
    {
        CreateCharacter(_grandBab);
    }
    
    public void GenerateTwinBab()
    {
        CreateCharacter(_twinBab);
    }

    public void Suicide()
    {
        if(_ctrl != null)
        {
            _ctrl.Suicide();
        }
    }

    /// <summary>
    /// Unity also calls Reset in the editor outside play mode, so the guard stops a scene load
    /// while editing.
    /// </summary>
    public void Reset()
    {
        if (!Application.isPlaying) return;
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
    #endregion

    private void CreateCharacter(GameObject prefab)
    {
        if(_ctrl != null)
        {
            // The tester is removed before Die so the dying character stops reacting to keyboard
            // and mouse input.
            Destroy(_ctrl.GetComponent<CharacterTester>());
            _ctrl.Die();
        }

        GameObject go = Instantiate(prefab);
        go.transform.position = _characterSpawnPoint.position;

        // The tester and this class share the same CharacterCtrl, so Suicide and the next spawn
        // act on the character being played.
        CharacterTester tester = go.AddComponent<CharacterTester>();
        tester._ctrl = go.GetComponent<CharacterCtrl>();
        _ctrl = go.GetComponent<CharacterCtrl>();

        GameManager.instance.RegisterBehaviour(_ctrl.gameObject);
    }
}
