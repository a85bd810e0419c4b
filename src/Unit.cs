/*
 * Data asset for one unit type: speed, combat values, ranges, health, cost and sprites. It can be
 * created from the asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "new Unit", menuName = "Unit")]
public class Unit : ScriptableObject {
    public int moveSpeed;
    public float attackSpeed;
    public int attack;
    public float range;
    public float viewRange;
    public int health;
    public int cost;
    public Sprite sprite;

    public Sprite markedCircle;
}
