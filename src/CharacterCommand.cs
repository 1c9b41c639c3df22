/// <summary>
/// Turns a split command into a character instruction from fields 1 to 5: sync, index, type,
/// variant, duration. Unparsable numbers fall back to true, 0, 0, 0; fewer than six fields throws.
/// </summary>
public struct CharacterCommand
{
    public bool sync;
    public int index;
    public string type;
    public int variant;
    public float duration;

    public CharacterCommand(string[] command)
    {
        if(!bool.TryParse(command[1], out sync))
        {
            sync = true;
        }

        if(!int.TryParse(command[2], out index))
        {
            index = 0;
        }

        type = command[3];

        if (!int.TryParse(command[4], out variant))
        {
            variant = 0;
        }

        if (!float.TryParse(command[5], out duration))
        {
            duration = 0;
        }
    }
}
