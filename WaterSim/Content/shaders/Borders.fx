// Boundary lines: each border texel becomes xScale times its inward neighbour.
#include "Fluid.fxh"

float xScale;
texture xTargetTex;
float4x4 xWorldViewProj;

sampler TargetSampler = sampler_state { Texture = <xTargetTex>; MinFilter = Point; MagFilter = Point; MipFilter = None; AddressU = Clamp; AddressV = Clamp; };

struct BorderVSOutput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
    float2 Direction : TEXCOORD1;
};

// Lines come in clip space; xWorldViewProj is set by the line renderer but not used.
BorderVSOutput BorderVS(VSInput input)
{
    BorderVSOutput output;
    output.Position = float4(input.Position.xy + float2(-1, 1) / xViewportSize, 0, 1);
    output.TexCoord = float2(input.Position.x * 0.5 + 0.5, -input.Position.y * 0.5 + 0.5);
    output.Direction = input.Color.xy;
    return output;
}

float4 BorderPS(float2 uv : TEXCOORD0, float2 direction : TEXCOORD1) : COLOR0
{
    return xScale * tex2D(TargetSampler, uv + direction * xInvDim);
}

technique Borders
{
    pass P0
    {
        VertexShader = compile vs_3_0 BorderVS();
        PixelShader = compile ps_3_0 BorderPS();
    }
}
