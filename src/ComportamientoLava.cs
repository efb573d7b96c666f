/*
 * Reports a player that enters this trigger to the manager by its number; deactivates any other
 * object not tagged effect, reporting those tagged bicho first.
 */
using UnityEngine;

public class ComportamientoLava : MonoBehaviour
{

    public GameManager manager;
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            manager.PlayerLavaFallEvent(other.gameObject.GetComponent<JugadorScript>().numero);
        }
        else
        if (!other.gameObject.CompareTag("effect"))
        {
            if (other.gameObject.CompareTag("bicho")) manager.EnemyLavaFallEvent(other.gameObject);

            other.gameObject.SetActive(false);
        }

    }
}
