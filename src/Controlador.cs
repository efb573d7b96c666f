/*
 * Loads a scene by name after logging it, or quits the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Controlador : MonoBehaviour

{
    public void CambiarEscena(string nombre)
    {

        print("Cambiando a la escena" + nombre);

        SceneManager.LoadScene(nombre);
    }

    public void Salir()
    {
        Application.Quit();
    }
}
