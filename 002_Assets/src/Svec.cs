public class Svec
{
    // vector of values and indices
    float[] vals;
    int[] indx;
    int len;

    public Svec()
    {
        vals = null;
        indx = null;

        // zero length
        len = 0;
    }

    public int GetLen()
    {
        return len;
    }

    public int[] GetInd()
    {
        return indx;
    }

    public float[] GetVal()
    {
        return vals;
    }

    public void Zero()
    {
        if (len != 0)
        {
            for (int k = 0; k < len; k++)
            {
                vals[k] = 0.0f;
            }
        }
    }

    public void Clear()
    {
        vals = null;
        indx = null;

        // zero length
        len = 0;
    }

    // insert or update the [ind,value] -> indx,vals
    // assumes that all the arrays are kept in ascending order
    public void AddVal(int ind, float val)
    {
        if (len != 0)
        {
            int pos = lower_bound(indx, len, ind);
            if ((pos < len) && (ind == indx[pos]))
            {
                vals[pos] = vals[pos] + val;
            }

            else if ((pos == 0) && (ind < indx[pos]))
            {
                /* zeroth position and smaller than any existing values*/
                len++;
                float[] tmp_val = new float[len];
                int[] tmp_ind = new int[len];
                tmp_val[0] = val;
                tmp_ind[0] = ind;
                System.Array.Copy(vals, 0, tmp_val, 1, len - 1);
                System.Array.Copy(indx, 0, tmp_ind, 1, len - 1);
                indx = tmp_ind;
                vals = tmp_val;
            }

            else if (pos == len)
            {
                /* largest place */
                len++;
                float[] tmp_val = new float[len];
                int[] tmp_ind = new int[len];
                System.Array.Copy(vals, 0, tmp_val, 0, len - 1);
                System.Array.Copy(indx, 0, tmp_ind, 0, len - 1);
                tmp_val[len - 1] = val;
                tmp_ind[len - 1] = ind;
                indx = tmp_ind;
                vals = tmp_val;
            }
            else
            {
                int ntmp = pos + 1;
                len++;
                float[] tmp_val = new float[len];
                int[] tmp_ind = new int[len];
                System.Array.Copy(vals, 0, tmp_val, 0, ntmp);
                System.Array.Copy(indx, 0, tmp_ind, 0, ntmp);
                tmp_val[ntmp] = val;
                tmp_ind[ntmp] = ind;
                System.Array.Copy(vals, ntmp, tmp_val, ntmp + 1, len - ntmp - 1);
                System.Array.Copy(indx, ntmp, tmp_ind, ntmp + 1, len - ntmp - 1);
                indx = tmp_ind;
                vals = tmp_val;
            }
        }
        else
        {
            vals = new float[1];
            indx = new int[1];
            len = 1;
            indx[0] = ind;
            vals[0] = val;
        }
    }

    // Find insertion position using binary search
    // iv = array of int in ascending order, ll = number of used entries in 'iv'
    // returns: 0 if ll==0
    // for ll==1: 0 if ik <= iv[0], otherwise 1
    // otherwise: the position of the last entry not greater than ik,
    // or 0 if ik is smaller than all entries
    public int lower_bound(int[] iv, int ll, int ik)
    {
        int param = 0;
        // binary chop for 'ik' in 'iv'
        if (ll != 0)
        {
            int ilow = 0;
            int ihigh = ll - 1;

            if (ll == 1)
            {
                if (ik <= iv[0])
                {
                    return param;
                }
                else
                {
                    return param = 1;
                }
            }

            bool iex = false;
            int ipos = (ilow + ihigh) / 2;
            while (!iex)
            {
                if (ik < iv[ipos])
                {
                    ihigh = ipos;
                }
                else if (ik > iv[ipos])
                {
                    ilow = ipos;
                }
                else if (ik == iv[ipos])
                {
                    param = ipos;
                    iex = true;
                }

                ipos = (ilow + ihigh) / 2;
                if (System.Math.Abs((ilow - ihigh)) < 2)
                {
                    if (ik < iv[ihigh])
                    {
                        param = ilow;
                    }
                    else
                    {
                        param = ihigh;
                    }

                    iex = true;
                }
            }

            return param;
        }

        return 0;
    }
}
