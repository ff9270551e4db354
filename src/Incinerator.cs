/*
 * Declares an Incinerator building type adding nothing to Building.
 */
using UnityEngine;

public class Incinerator : Building {

    public Incinerator() {
    }
}
