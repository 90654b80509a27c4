// Size, weight and centre of gravity of one voxel ("jerry can") of the stability grid.
public class JerryCanData
{
    public float width, height, length, weight, zwrtpnt_width, zwrtpnt_height, zwrtpnt_length;
}
