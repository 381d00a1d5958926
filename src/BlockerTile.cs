/*
 * A normal tile type that adds no members of its own.
 */
using UnityEngine;

public class BlockerTile : NormalTile {

}
