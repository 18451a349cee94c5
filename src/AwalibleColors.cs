/*
 * Serializable entry pairing a name and an enabled flag with a Painter colour; the constructor
 * leaves id at zero.
 */
using System;

[Serializable]
public class AwalibleColors
{
    public string name;

    public bool isenabled;

    public int id;
    public Painter.AwalibleColors type;

    public AwalibleColors(string n, bool e, Painter.AwalibleColors color)
    {
        type = color;
        name = n;
        isenabled = e;
    }
}
