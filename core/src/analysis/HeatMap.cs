/*
 * Accumulates non-negative integer weights on a width-by-height grid and renders them as a heat
 * map. add and erase change single cells. fillColorField copies the cells into the centre of a
 * zero-bordered double buffer and blurs it FilterIterations times with a separable box filter that
 * reuses the filtered and temp buffers. It then divides by the largest blurred value and maps each
 * cell to an ARGB colour, from blue at low intensity to red at the peak.
 */
using core.util;



namespace core.analysis
{

/*
 * Heatmap extraction
 */
public class HeatMap
{
    /// <summary>
    /// Repeated box blurs approximate a Gaussian; each pass spreads a point by another
    /// kernelRadius.
    /// </summary>
    const int FilterIterations = 4;

    int kernelSize;
    int kernelRadius;
    int width;
    int height;
    long[] values;
    int padding;
    int paddedWidth;
    int paddedHeight;
    double[] filtered;
    double[] temp;
    
    
    // kernelSize is odd (2 * kernelRadius + 1). The box filter needs a zero border of kernelRadius around the field;
    // a padding of FilterIterations * kernelRadius keeps the blur of points near the edges from being clipped.
    public HeatMap( int width, int height, int kernelSize )
    {
        this.width = width;
        this.height = height;
        this.kernelSize = kernelSize;
        // kernelSize 5 gives radius 2 and padding 8; with width 100 the padded width is 116.
        kernelRadius = kernelSize / 2;
        padding = FilterIterations * kernelRadius;
        paddedWidth = width + 2 * padding;
        paddedHeight = height + 2 * padding;
        values = new long[ width * height ];
        filtered = new double[ paddedWidth * paddedHeight ];
        temp = new double[ paddedWidth * paddedHeight ];
    }
    
    
    [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void add( core.vecmath.Point2i position, long value )
    {
        core.util.Assert.assert( 0 <= position.x && position.x < width, "", "", "", 58 );
        core.util.Assert.assert( 0 <= position.y && position.y < height, "", "", "", 59 );
        
        // Row-major index: with width 10, position (3, 2) is cell 23.
        values[ position.y * width + position.x ] += value;
    }

    
    [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void erase( core.vecmath.Point2i position, long value )
    {
        core.util.Assert.assert( 0 <= position.x && position.x < width, "", "", "", 66 );
        core.util.Assert.assert( 0 <= position.y && position.y < height, "", "", "", 67 );
        // Refuses an erase that would take the cell below zero.
        core.util.Assert.assert( 0L <= values[ position.y * width + position.x ] - value, "", "", "", 68 );
        
        values[ position.y * width + position.x ] -= value;
    }

    
    public void fillColorField( ref int[] colorField, double maxOpacity )
    {   
        maxOpacity = global::System.Math.Clamp( maxOpacity, 0f, 1f );

        // The previous call's filter passes wrote into the border, so the whole buffer is zeroed
        // before the cells are copied in.
        global::System.Array.Clear( filtered, 0, filtered.Length );
        
        double maxValue;
        
        int sourceIndex = 0;
        // Each outer step copies one whole row, so toPaddedIndex is evaluated only once per row.
        while( sourceIndex < values.Length ) {
            int targetIndex = toPaddedIndex( sourceIndex );

            for( int column = 0; column < width; column++ ) {
                filtered[ targetIndex ] = values[ sourceIndex ];
                
                sourceIndex++;
                targetIndex++;
            }
        }
        
        for( int iteration = 0; iteration < FilterIterations; iteration++ )
            applyBoxFilterInternal( iteration );
        
        // Find the maximum
        
        maxValue = double.Epsilon;
        
        // Starting at double.Epsilon keeps the division below finite when every cell is zero; all
        // intensities are then 0.
        foreach( double value in filtered ) {
            if( maxValue < value )
                maxValue = value;
        }
                
        int fieldIndex = 0;
        while( fieldIndex < colorField.Length ) {
            int filteredIndex = toPaddedIndex( fieldIndex );
                        
            for( int column = 0; column < width; column++ ) {
                double intensity = filtered[ filteredIndex ] / maxValue;

                // Opacity reaches its cap by half intensity: intensity 0.25 gives 0.5 unless
                // maxOpacity is lower.
                double opacity = global::System.Math.Min( 2f * intensity, maxOpacity );
                // Hue runs from 240 (blue) at zero intensity to 0 (red) at the maximum; intensity
                // 0.5 gives 120 (green).
                double hue = global::System.Math.Max( 0f, 240f * ( 1f - intensity ) );
          
                colorField[ fieldIndex ] = core.util.ColorUtil.makeARGB32FromHSV( hue, 1f, 1f, opacity );

                fieldIndex++;
                filteredIndex++;
            }
        }
    }
    
    
    int toPaddedIndex( int index )
    {
        int column = index % width;  
        // With width 10, padding 4 and paddedWidth 18, index 23 (row 2, column 3) maps to (2 + 4)
        // * 18 + 3 + 4 = 115.
        return ( index / width + padding ) * paddedWidth + column + padding;
    }
    
    
    /// <summary>
    /// The horizontal pass writes row sums from filtered into temp, and the vertical pass writes
    /// column sums of temp back into filtered. Cells within radius of the padded edge are skipped
    /// so that every index plus or minus kernelRadius stays inside the arrays.
    /// </summary>
    void applyBoxFilterInternal( int iteration )
    {
        double[] source = filtered;
        double[] pass = temp;
        double[] target = filtered;
        
        int radius = kernelRadius;
        
        double weight = 1f / ( double )kernelSize;
        
        // Horizontal pass

        int row = radius;
        int column;

        for( ; row < paddedHeight - radius; row++ ) {
            column = radius;
            
            int index = row * paddedWidth + column;
          
            pass[ index ] = 0;
            
            int offset;
            
            for( offset = 0; offset <= kernelRadius; offset++ )
                pass[ index ] += weight * source[ index + offset ];

            column = radius + 1;
            
            for( ; column < paddedWidth - radius; column++ ) {
                index = row * paddedWidth + column;
                
                // Sliding window: add the sample entering on the right and subtract the one
                // leaving on the left, so each cell costs the same whatever the kernel size.
                pass[ index ] = pass[ index - 1 ] + weight * source[ index + kernelRadius ] - weight * source[ index - 1 - kernelRadius ];
            }
        }

        // Vertical pass

        row = radius;

        int x;
        for( x = radius; x < paddedWidth - radius; x++ ) {
            int index = row * paddedWidth + x;
            
            target[ index ] = 0;
            
            int offset;
            for( offset = 0; offset <= kernelRadius; offset++ ) {
                int sampleIndex = index + offset * paddedWidth;
                
                target[ index ] += weight * pass[ sampleIndex ];
            }
        }

        row = radius + 1;
        
        for( ; row < paddedHeight - radius; row++ ) {
            for( x = radius; x < paddedWidth - radius; x++ ) {
                int index = row * paddedWidth + x;
                int above = index - paddedWidth;
                
                // The same running sum down each column, built on the finished cell directly
                // above.
                target[ index ] = target[ above ] + weight * pass[ index + kernelRadius * paddedWidth ] - weight * pass[ above - kernelRadius * paddedWidth ];
            }
        }
    }
}

}
