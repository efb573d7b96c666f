/*
 * Hit-point counter reset to maxHP by Start and Refill; Damage reports whether hp fell to zero or
 * below.
 */
using UnityEngine;

public class FernetController : MonoBehaviour
{
    public int maxHP = 20000;
    private int hp = 0;



    void Start()
    {
        hp = maxHP;
    }

    public bool Damage(int damage)
    {
        return (hp -= damage) <= 0;
    }
    public void Refill()
    {
        hp = maxHP;
    }
    public int getHP()
    {
        return hp;
    }
}
